/*
 * Keeps a transform's local position, rotation and scale fixed at the values last recorded by
 * Capture. Each LateUpdate writes back any of the three that differ, undoing changes made earlier
 * that frame. Until Capture runs, the serialized values are enforced.
 */
using UnityEngine;

namespace ElteVik.Altar;

public sealed class AltarVisualAnchor : MonoBehaviour
{
    [SerializeField] private Vector3 _position;
    [SerializeField] private Quaternion _rotation;
    [SerializeField] private Vector3 _scale;

    public void Capture()
    {
        _position = transform.localPosition;
        _rotation = transform.localRotation;
        _scale = transform.localScale;
    }

    private void LateUpdate()
    {
        if (transform.localPosition != _position)
        {
            transform.localPosition = _position;
        }

        if (transform.localRotation != _rotation)
        {
            transform.localRotation = _rotation;
        }

        if (transform.localScale != _scale)
        {
            transform.localScale = _scale;
        }
    }
}
