/*
 * A component that only holds an array of Unity object references.
 */
using UnityEngine;

public class SharedObjects : MonoBehaviour
{
    public UnityEngine.Object[] objects;
}
