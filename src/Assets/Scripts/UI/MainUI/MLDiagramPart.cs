/*
 * Holds the images, title and crits texts of one part of a layout diagram.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class MainUI : MonoBehaviour
{
	public partial class MLDiagramPart
	{
		public MechlabLayoutDiagram owner;
		public Critical.MechPart part;
		public Image main;
		public Image underTitle;
		public Text pTitle;
		public Text pCrits;
		public Color mechPartLabel_defaultColor;
	}
}
