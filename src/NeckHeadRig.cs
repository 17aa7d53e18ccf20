/*
 * Unity component that only stores a neck Transform and a head Transform. The fields are public,
 * so Unity serializes them for the Inspector. The class adds no behaviour and only exposes the two
 * references.
 */
using UnityEngine.Rendering.PostProcessing;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


using Type = System.Type;
using MethodInfo = System.Reflection.MethodInfo;
using BindingFlags = System.Reflection.BindingFlags;
using StructLayoutAttribute = System.Runtime.InteropServices.StructLayoutAttribute;
using LayoutKind = System.Runtime.InteropServices.LayoutKind;
using CharSet = System.Runtime.InteropServices.CharSet;
using MethodImpl = System.Runtime.CompilerServices.MethodImplAttribute;
using MethodImplOptions = System.Runtime.CompilerServices.MethodImplOptions;

using BSerializable = System.SerializableAttribute;

#pragma warning disable

public class NeckHeadRig : MonoBehaviour
{
    public Transform m_Neck;
    public Transform m_Head;

}
