using UnityEngine;
using System.Collections.Generic;

public partial class MainUI : MonoBehaviour
{
	public partial class MechLab
	{
		public partial class ItemStockpileUI
		{
			public ItemStockpileUI(MechLab owner)
			{
				mechLab = owner;
			}

			public IEnumerable<CriticalLabItem> items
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

			public CriticalBlueprint.Filter filters
			{
				get { return _filters; }
				set { _filters = value; }
			}

			public void Update()
			{
			}
		}
	}
}
