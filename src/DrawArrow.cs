/*
 * Draws an arrow as three rays: a shaft from pos to pos + direction, plus two head strokes angled
 * back from the tip. The Gizmos overloads work only inside gizmo drawing callbacks. The Debug
 * overloads show in the Scene view. The head is always one world unit long, whatever the size of
 * direction.
 */
using UnityEngine;

public static class DrawArrow
{
    private const float arrowHeadLength = 1f;
    private const float arrowHeadAngle = 20f;
 
    public static void ForGizmo(Vector3 pos, Vector3 direction)
    {
        Gizmos.DrawRay(pos, direction);
        // LookRotation maps local +Z onto direction, and the Euler turn of 180±20 degrees about
        // local Y makes the stroke point back from the tip. For direction (0,0,2), this stroke is
        // (sin200, 0, cos200) ≈ (-0.34, 0, -0.94).
        Vector3 right = Quaternion.LookRotation(direction)* Quaternion.Euler(0, 180+arrowHeadAngle, 0)*new Vector3(0,0,1);
        Vector3 left = Quaternion.LookRotation(direction)*Quaternion.Euler(0,180-arrowHeadAngle,0)*new Vector3(0,0,1);
        Gizmos.DrawRay(pos + direction, right * arrowHeadLength);
        Gizmos.DrawRay(pos + direction, left * arrowHeadLength);
    }
 
    public static void ForGizmo(Vector3 pos, Vector3 direction, Color color) {
        // The colour is left set on Gizmos, so gizmos drawn after this call keep it.
        Gizmos.color = color;
        Gizmos.DrawRay(pos, direction);
        Vector3 right = Quaternion.LookRotation(direction) * Quaternion.Euler(0, 180 + arrowHeadAngle, 0) * new Vector3(0, 0, 1);
        Vector3 left = Quaternion.LookRotation(direction) * Quaternion.Euler(0, 180 - arrowHeadAngle, 0) * new Vector3(0, 0, 1);
        Gizmos.DrawRay(pos + direction, right * arrowHeadLength);
        Gizmos.DrawRay(pos + direction, left * arrowHeadLength);
 
    }
 
    public static void ForDebug(Vector3 pos, Vector3 direction)
    {
        // A white arrow, with the head worked out by the coloured overload.
        ForDebug(pos, direction, Color.white);
    }
 
    public static void ForDebug(Vector3 pos, Vector3 direction, Color color) {
 
        Debug.DrawRay(pos, direction, color);
        Vector3 right = Quaternion.LookRotation(direction) * Quaternion.Euler(0, 180 + arrowHeadAngle, 0) * new Vector3(0, 0, 1);
        Vector3 left = Quaternion.LookRotation(direction) * Quaternion.Euler(0, 180 - arrowHeadAngle, 0) * new Vector3(0, 0, 1);
        Debug.DrawRay(pos + direction, right * arrowHeadLength, color);
        Debug.DrawRay(pos + direction, left * arrowHeadLength, color);
    }
}
