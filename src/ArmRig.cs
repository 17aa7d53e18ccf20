/*
 * Unity component that only holds two Transform references, one per arm. It has no methods, so any
 * offset applied to these bones comes from code that reads the fields.
 */
using UnityEngine.Rendering.PostProcessing;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using RootMotion.FinalIK;

using Type = System.Type;
using MethodInfo = System.Reflection.MethodInfo;
using BindingFlags = System.Reflection.BindingFlags;
using StructLayoutAttribute = System.Runtime.InteropServices.StructLayoutAttribute;
using LayoutKind = System.Runtime.InteropServices.LayoutKind;
using CharSet = System.Runtime.InteropServices.CharSet;
using MethodImpl = System.Runtime.CompilerServices.MethodImplAttribute;
using MethodImplOptions = System.Runtime.CompilerServices.MethodImplOptions;
using ThreadStatic = System.ThreadStaticAttribute;

using BSerializable = System.SerializableAttribute;

#pragma warning disable

public class ArmRig : MonoBehaviour
{
    public Transform m_ArmLeft; // only can be offset by roation
    /// <summary>
    /// Public, so Unity serializes it and it can be set in the Inspector; nothing in this class
    /// checks it for null.
    /// </summary>
    public Transform m_ArmRight;
}
