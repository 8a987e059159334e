/*
 * Shows a variant's installed criticals as one column per mech part, each column listing lab
 * items. The constructor stacks the eight columns vertically under the mech lab's left panel, or
 * under the main UI when there is none, then arranges every part once. ArrangeCriticals must be
 * called again for a part whenever its criticals change. All columns share one items list, and
 * each item knows its column through its panel. Update, called each frame, sets visibility from
 * the lab page and forwards to the columns and items.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public partial class MainUI : MonoBehaviour
{
	public class MechlabLayoutDiagram
	{
		public enum DiagramMode
		{
			Normal,
			HD
		}

		public DiagramMode diagramMode;
		public bool fatCriticalDisplay;

		public Image main;
		public Dictionary<Critical.MechPart, MLDiagramPart> parts = new Dictionary<Critical.MechPart, MLDiagramPart>();
		/// <summary>
		/// Static, so shared by every diagram; its maxSize times a part's default critical space
		/// sizes that part's column.
		/// </summary>
		public static CriticalLabItem.ItemTabSizes itemSizes = new CriticalLabItem.ItemTabSizes(18f, 18f, 2f);

		private Variant _subject;
		private Critical.MechPart _mechPart = Critical.MechPart.TorsoC;
		private LinkedList<CriticalLabItem> _items;

		public MechlabLayoutDiagram(Variant v)
		{
			_subject = v;
			Transform parent = mainUI.transform;
			if (mainUI.mechLab != null && mainUI.mechLab.left != null)
			{
				parent = mainUI.mechLab.left.rectTransform;
			}
			main = CreateImageRect(parent);
			main.gameObject.name = "Diagram";
			main.color = Color.clear;
			main.raycastTarget = false;
			// A third of the screen width at 85%, and 80% of its height; on 1920x1080 that is 544
			// x 864.
			SetRectSize(main.rectTransform, Screen.width / 3f * 0.85f, Screen.height * 0.8f);
			VerticalLayoutGroup vert = main.gameObject.AddComponent<VerticalLayoutGroup>();
			// The group sets child heights but never stretches them, so each column keeps its own
			// height.
			vert.childForceExpandHeight = false;
			vert.childControlHeight = true;
			vert.spacing = 4f;

			AddPart("Head", Critical.MechPart.Head);
			AddPart("Center Torso", Critical.MechPart.TorsoC);
			AddPart("Left Torso", Critical.MechPart.TorsoL);
			AddPart("Right Torso", Critical.MechPart.TorsoR);
			AddPart("Left Arm", Critical.MechPart.ArmL);
			AddPart("Right Arm", Critical.MechPart.ArmR);
			AddPart("Left Leg", Critical.MechPart.LegL);
			AddPart("Right Leg", Critical.MechPart.LegR);

			foreach (var part in parts.Keys)
			{
				ArrangeCriticals(part, null);
			}
		}

		void AddPart(string title, Critical.MechPart part)
		{
			MLDiagramPart column = new MLDiagramPart(this, main.rectTransform, Critical.DefaultCriticalSpace(part) * itemSizes.maxSize, title, part);
			column.main.gameObject.name = title;
			parts.Add(part, column);
		}

		public Variant subject
		{
			get { return _subject; }
		}

		public LinkedList<CriticalLabItem> items
		{
			get
			{
				if (_items == null)
				{
					_items = new LinkedList<CriticalLabItem>();
				}
				return _items;
			}
		}

		public Critical.MechPart mechPart
		{
			get { return _mechPart; }
			set { _mechPart = value; }
		}

		//one item per installed critical of the part (fixed criticals spanning several parts show in each); items of criticals
		//gone from the part are dropped, then the column follows the variant's order
		public void ArrangeCriticals(Critical.MechPart part, Critical changed)
		{
			MLDiagramPart panel = null;
			// Nothing to do without a variant, or for a part that has no column.
			if (_subject == null || !parts.TryGetValue(part, out panel))
			{
				return;
			}
			LinkedList<CriticalLabItem> gone = null;
			foreach (var item in items)
			{
				// Only this column's items are checked; an item goes when its critical is null,
				// belongs to another variant, or no longer covers this part.
				if (item.panel == panel && (item.critical == null || item.critical.ownerVariant != _subject || (item.critical.mechPart & part) == 0))
				{
					// Collected first, because removing from the list inside the foreach over it
					// would break that enumeration.
					if (gone == null) { gone = new LinkedList<CriticalLabItem>(); }
					gone.AddLast(item);
				}
			}
			if (gone != null)
			{
				foreach (var item in gone)
				{
					items.Remove(item);
					// Taken off the list at once; the object is not destroyed here but handed to
					// MechlabItemRemoval.
					item.main.gameObject.AddComponent<MechlabItemRemoval>();
				}
			}
			// Sibling index 0 is left alone, so items take indices from 1 in the variant's order:
			// criticals A then B covering the part land at 1 and 2.
			int sibling = 1;
			foreach (Critical c in _subject.criticals)
			{
				// mechPart is tested as flags, so a critical spanning several parts is listed in
				// each of their columns.
				if ((c.mechPart & part) == 0)
				{
					continue;
				}
				CriticalLabItem found = null;
				foreach (var item in items)
				{
					if (item.panel == panel && item.critical == c)
					{
						found = item;
						break;
					}
				}
				if (found == null)
				{
					found = new CriticalLabItem(c, panel, itemSizes, CriticalLabItem.Storage.Installed);
					items.AddLast(found);
					// Only items created while the Groups page is open get their group toggles
					// here; existing items are left as they are.
					if (mainUI.mechLab != null && mainUI.mechLab.page == MechLab.Page.Groups && c.blueprint.mechlabItemType == MechLab.ItemDisplayType.Weapon)
					{
						found.group1.gameObject.SetActive(true);
						found.group2.gameObject.SetActive(true);
						found.group3.gameObject.SetActive(true);
						found.group4.gameObject.SetActive(true);
						found.group5.gameObject.SetActive(true);
					}
				}
				// Runs for found items too, so a reordered variant also reorders its column.
				found.main.rectTransform.SetSiblingIndex(sibling++);
			}
		}

		public void Update()
		{
			// Visible on every page but Overview, and always when there is no mech lab.
			bool visible = mainUI.mechLab == null || mainUI.mechLab.page != MechLab.Page.Overview;
			// SetActive is called only on a change, not every frame.
			if (main.gameObject.activeSelf != visible)
			{
				main.gameObject.SetActive(visible);
			}
			foreach (var part in parts.Values)
			{
				part.Update();
			}
			foreach (var item in items)
			{
				item.Update();
			}
		}

		public void Destroy()
		{
			items.Clear();
			parts.Clear();
			if (main != null)
			{
				// Destroying the root also destroys the column and item objects parented under it.
				Object.Destroy(main.gameObject);
			}
		}
	}
}
