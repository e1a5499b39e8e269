/*
 * Empty MonoBehaviour with no store behaviour of its own.
 */
using UnityEngine;

public class IosStore : MonoBehaviour
{
}
