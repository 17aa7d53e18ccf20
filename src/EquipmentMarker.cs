using UnityEngine;

// The marker component of the coach center's equipment objects: StadiumCourtSwitch adds it,
// disabled, to the On object of every piece of equipment.
internal class EquipmentMarker : MonoBehaviour
{
}
