/*
 * Builds and runs the mech lab's stockpile panel: a row of filter tabs, a column header and the
 * shared scroll list with one item per stockpile blueprint. Tabs set the lab's display type, page
 * and filter mask, then reapply the filter. The Tech header flips the tech sort and reorders the
 * list. Update hides the panel on the Overview and Groups pages, reapplies filters after leaving
 * Groups and updates the items while the panel is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public partial class MainUI : MonoBehaviour
{
	public partial class MechLab
	{
		public partial class ItemStockpileUI
		{
			/// <summary>
			/// Shared by every instance; the list spacing and each item's height come from it.
			/// </summary>
			public static CriticalLabItem.ItemTabSizes itemSizes = new CriticalLabItem.ItemTabSizes(20f, 24f, 2f);
			/// <summary>
			/// Holds the lab page seen on the last Update, to detect page changes.
			/// </summary>
			Page lastPage;

			public ItemStockpileUI(MechLab owner)
			{
				mechLab = owner;
				var font = ZFont.GetByName(mainUI.fonts, "wepstring_green");

				main = CreateImageRect(owner.right.rectTransform);
				main.gameObject.name = "Stockpile";
				main.color = Color.clear;
				main.raycastTarget = false;
				// A third of the screen width less 15 %, by 80 % of the height: 544 by 864 on a
				// 1920 by 1080 screen.
				SetRectSize(main.rectTransform, Screen.width / 3f * 0.85f, Screen.height * 0.8f);
				VerticalLayoutGroup vert = main.gameObject.AddComponent<VerticalLayoutGroup>();
				vert.childForceExpandHeight = false;
				vert.childControlHeight = true;
				vert.spacing = 4f;

				//filter tabs
				tabs = CreateImageRect(main.rectTransform);
				tabs.color = Color.clear;
				tabs.gameObject.AddComponent<LayoutElement>().preferredHeight = 48f;
				HorizontalLayoutGroup tabsLayout = tabs.gameObject.AddComponent<HorizontalLayoutGroup>();
				tabsLayout.childForceExpandWidth = false;
				tabsLayout.spacing = 8f;
				Tab(font, "Energy", CriticalBlueprint.Filter.Energy, ItemDisplayType.Weapon, Page.Weapons);
				Tab(font, "Ballistic", CriticalBlueprint.Filter.Ballistic, ItemDisplayType.Weapon, Page.Weapons);
				Tab(font, "Missile", CriticalBlueprint.Filter.Missile, ItemDisplayType.Weapon, Page.Weapons);
				Tab(font, "Plasma", CriticalBlueprint.Filter.Plasma, ItemDisplayType.Weapon, Page.Weapons);
				// A tab may combine filter bits, so the Ammo tab shows items with any of the three
				// ammo bits.
				Tab(font, "Ammo", CriticalBlueprint.Filter.BallisticAmmo | CriticalBlueprint.Filter.MissileAmmo | CriticalBlueprint.Filter.PlasmaAmmo, ItemDisplayType.Ammo, Page.Ammo);
				Tab(font, "Equipment", CriticalBlueprint.Filter.Equipment, ItemDisplayType.Equipment, Page.Equipment);
				Tab(font, "Engine", CriticalBlueprint.Filter.Engine | CriticalBlueprint.Filter.Gyro, ItemDisplayType.Equipment, Page.Equipment);
				Tab(font, "Structure", CriticalBlueprint.Filter.Structural, ItemDisplayType.Equipment, Page.Equipment);
				Tab(font, "Armor", CriticalBlueprint.Filter.Armor, ItemDisplayType.Armor, Page.Equipment);

				//column header; its Tech label sorts the list by tech
				listColumnLabels = ColumnLabels(main);
				Text tech = Main.FindByName(listColumnLabels.rectTransform, "Tech").GetComponent<Text>();
				tech.gameObject.AddComponent<Button>().onClick.AddListener(() =>
				{
					// Any value other than Sphere switches to Sphere, so only Sphere flips to
					// Clan.
					lastTekSort = lastTekSort == CriticalBlueprint.Tech.Sphere ? CriticalBlueprint.Tech.Clan : CriticalBlueprint.Tech.Sphere;
					tech.text = lastTekSort == CriticalBlueprint.Tech.Sphere ? "Tech I.S." : "Tech Clan";
					SortByTech();
				});

				vault = CreateImageRect(main.rectTransform);
				vault.color = Color.clear;
				vault.raycastTarget = false;
				vault.gameObject.AddComponent<LayoutElement>().flexibleHeight = 1f;
				// Moves MainUI's own scroll rect under this panel rather than creating a new one.
				scroll = mainUI.scrollRect;
				scroll.transform.SetParent(vault.rectTransform);
				scroll.gameObject.GetComponent<Image>().color = Color.clear;
				scrollContent = CreateImageRect(scroll.content);
				scrollContent.color = Color.clear;
				scrollContent.raycastTarget = false;
				VerticalLayoutGroup scrollVert = scrollContent.gameObject.AddComponent<VerticalLayoutGroup>();
				scrollVert.childForceExpandHeight = false;
				scrollVert.childControlHeight = true;
				scrollVert.spacing = itemSizes.itemSpacing;

				foreach (CriticalBlueprint bp in Main.vault.stockpile.Values)
				{
					// Blueprints with no specific type get no list item.
					if (bp.specificType == CriticalBlueprint.SpecificType.None)
					{
						continue;
					}
					var item = new CriticalLabItem(bp, scrollContent.rectTransform, itemSizes, CriticalLabItem.Storage.Stockpile);
					// The items getter creates a LinkedList, which the next line casts back to in
					// order to append.
					item.height = itemSizes.maxSize;
					((LinkedList<CriticalLabItem>)items).AddLast(item);
				}
				// Starts on the Energy mask and the lab's current page.
				_filters = CriticalBlueprint.Filter.Energy;
				lastPage = owner.page;
			}

			void Tab(ZFont font, string title, CriticalBlueprint.Filter filter, ItemDisplayType display, Page page)
			{
				Text text = CreateTextRect(font, tabs.rectTransform);
				text.text = title;
				text.gameObject.name = title;
				// Each tab's listener captures its own display type, page and mask.
				text.gameObject.AddComponent<Button>().onClick.AddListener(() =>
				{
					mechLab.displayType = display;
					mechLab.page = page;
					filters = filter;
					ApplyFilters();
				});
			}

			//shows the items of the chosen filters
			public void ApplyFilters()
			{
				foreach (var item in items)
				{
					// An item shows when its filter shares at least one bit with the mask, so an
					// empty mask hides all items.
					item.main.gameObject.SetActive((item.blueprint.filter & _filters) != 0);
				}
			}

			public void SortByTech()
			{
				// Two passes give the chosen tech's items sibling indexes from 0 up and put the
				// rest after them, each group in list order.
				int sibling = 0;
				foreach (var item in items)
				{
					if (item.blueprint.tech == lastTekSort)
					{
						item.main.rectTransform.SetSiblingIndex(sibling++);
					}
				}
				foreach (var item in items)
				{
					if (item.blueprint.tech != lastTekSort)
					{
						item.main.rectTransform.SetSiblingIndex(sibling++);
					}
				}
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
				bool visible = mechLab.page != Page.Overview && mechLab.page != Page.Groups;
				// Calls SetActive only when visibility changes.
				if (main.gameObject.activeSelf != visible)
				{
					main.gameObject.SetActive(visible);
				}
				if (lastPage != mechLab.page)
				{
					// Leaving Groups reapplies the current filter to the items.
					if (lastPage == Page.Groups)
					{
						ApplyFilters();
					}
					lastPage = mechLab.page;
				}
				if (visible)
				{
					foreach (var item in items)
					{
						item.Update();
					}
				}
			}
		}
	}
}
