/*
 * Stores one colour on a GameObject, which defaults to gray.
 */
using UnityEngine;

namespace SelvaNex
{
public class SculptInfo : MonoBehaviour
{
 public Color color = Color.gray;
}
}
