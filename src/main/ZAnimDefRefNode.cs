using UnityEngine;

//on a world node that an AnimDef refers to
public class ZAnimDefRefNode : MonoBehaviour
{
	public AnimDef parentAnimDef;
}
