using UnityEngine;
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

		private Variant _subject;
		private Critical.MechPart _mechPart = Critical.MechPart.TorsoC;
		private LinkedList<CriticalLabItem> _items;

		public MechlabLayoutDiagram(Variant v)
		{
			_subject = v;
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

		public void ArrangeCriticals(Critical.MechPart part, Critical changed)
		{
		}

		public void Update()
		{
		}

		public void Destroy()
		{
		}
	}
}
