/*
 * Declares a MonoBehaviour component with no members.
 */
using UnityEngine;
using Unity.Netcode;

public class ServerUIEditor : MonoBehaviour
{
}
