/*
 * Drives the mech lab screen. Changing the page swaps the side panel sprites and flips weapon rows
 * between group toggles and stat columns. The filter setters show or hide stockpile rows, and a
 * static per-chassis cache of variants is filled from bundled resources and persistent data files.
 * VarlistRefill builds one button per cached variant, and a click calls ResetVariantDiagram, which
 * replaces the diagram and rebuilds the armor UI against it. Update runs each frame and reads
 * diagram, stockpileUI, armorUI and diagram.subject without null checks, so all of them must exist
 * before it is called.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using System;
using Mech3DotNet;
using System.Collections.Generic;
using System.IO;

public partial class MainUI : MonoBehaviour
{
	public partial class MechLab
	{
		/// <summary>
		/// The setter only reacts when the page really changes. Entering Groups shows the five
		/// group toggles on weapon rows only, while leaving Groups restores the stat columns on
		/// every row that holds a critical, weapon or not.
		/// </summary>
		public Page page
		{
			get { return _page; }
			set
			{
				if (value != _page)
				{
					// Hidden columns free the space the group toggles occupy on the Groups page.
					if (value == Page.Groups)
					{
						foreach (var item in diagram.items)
						{
							if (item.critical != null && item.critical.blueprint.mechlabItemType == ItemDisplayType.Weapon)
							{
								item.group1.gameObject.SetActive(true);
								item.group2.gameObject.SetActive(true);
								item.group3.gameObject.SetActive(true);
								item.group4.gameObject.SetActive(true);
								item.group5.gameObject.SetActive(true);
								item.crt.gameObject.SetActive(false);
								item.tek.gameObject.SetActive(false);
								item.qty.gameObject.SetActive(false);
								item.ton.gameObject.SetActive(false);
							}
						}
					}
					else if (_page == Page.Groups)
					{
						foreach (var item in diagram.items)
						{
							if (item.critical != null)
							{
								item.group1.gameObject.SetActive(false);
								item.group2.gameObject.SetActive(false);
								item.group3.gameObject.SetActive(false);
								item.group4.gameObject.SetActive(false);
								item.group5.gameObject.SetActive(false);
								item.crt.gameObject.SetActive(true);
								item.tek.gameObject.SetActive(true);
								item.qty.gameObject.SetActive(true);
								item.ton.gameObject.SetActive(true);
							}
						}
					}

					// Overview pairs the single left panel with the double-width right panel, and
					// every other listed page uses single panels on both sides.
					switch (value)
					{
						case Page.Overview:
							right.sprite = mainUI.cachedSprites.GetByName("lab_panel_rightdouble");

							// Clamp stops the sprite edges sampling the opposite side of the
							// texture when stretched; the setting is on the shared texture, not a
							// copy.
							right.sprite.texture.wrapMode = TextureWrapMode.Clamp;
							left.sprite = mainUI.cachedSprites.GetByName("lab_panel_leftsingle");
							left.sprite.texture.wrapMode = TextureWrapMode.Clamp;
							break;
						case Page.Weapons:
						case Page.Ammo:
						case Page.Equipment:
						case Page.Groups:
							right.sprite = mainUI.cachedSprites.GetByName("lab_panel_rightsingle");
							right.sprite.texture.wrapMode = TextureWrapMode.Clamp;
							left.sprite = mainUI.cachedSprites.GetByName("lab_panel_leftsingle");
							left.sprite.texture.wrapMode = TextureWrapMode.Clamp;
							break;
					}
				}

				_page = value;
			}
		}

		/// <summary>
		/// Filters stockpile rows by equipment type: matching rows are shown and all others hidden,
		/// and rows with no blueprint are left as they are. Any assignment reapplies the filter,
		/// even of the same value. With no stockpileUI the value is only stored.
		/// </summary>
		public CriticalBlueprint.EquipmentType equipmentDisplay
		{
			get { return _equipmentDisplay; }
			set
			{
				if (stockpileUI != null)
					foreach (var item in stockpileUI.items)
					{
						var bp = item.blueprint;
						if (bp != null)
						{
							if (bp.equipmentType == value)
							{
								item.main.gameObject.SetActive(true);
							}
							else { item.main.gameObject.SetActive(false); }
						}
					}
				_equipmentDisplay = value;
			}
		}
		/// <summary>
		/// Works like equipmentDisplay but on weaponType. Both filters write the same row objects,
		/// so whichever setter ran last decides visibility.
		/// </summary>
		public CriticalBlueprint.WeaponType weaponTypeDisplay
		{
			get { return _weaponTypeDisplay; }
			set
			{
				if (stockpileUI != null)
					foreach (var item in stockpileUI.items)
					{
						var bp = item.blueprint;
						if (bp != null)
						{
							if (bp.weaponType == value)
							{
								item.main.gameObject.SetActive(true);
							}
							else { item.main.gameObject.SetActive(false); }
						}
					}
				_weaponTypeDisplay = value;
			}
		}
		/// <summary>
		/// Plain store; Update reads it to decide whether the armor UI is shown.
		/// </summary>
		public ItemDisplayType displayType
		{
			get { return _displayType; }
			set
			{
				_displayType = value;
			}
		}
		/// <summary>
		/// Replaces the armor UI with a fresh one tied to the current diagram, so it must run after
		/// diagram is replaced, as ResetVariantDiagram does. Unity destroys the old object at the
		/// end of the frame, not immediately.
		/// </summary>
		public void ArmorUI_Reset()
		{
			if (armorUI != null)
			{
				UnityEngine.Object.Destroy(armorUI.gameObject);
				armorUI = null;
			}
			armorUI = MechlabArmorUI.Create();
			// Resetting the local transform after parenting keeps the panel at the parent's origin
			// with no inherited offset, rotation or scale.
			armorUI.transform.SetParent(mid.rectTransform);
			armorUI.transform.localPosition = Vector3.zero;
			armorUI.transform.localRotation = Quaternion.identity;
			armorUI.transform.localScale = Vector3.one;
			armorUI.labDiagram = diagram;
			armorUI.main.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, panelAverageTallest);
		}
		/// <summary>
		/// Evaluated once, when the class statics are initialised, so later resolution changes are
		/// not followed; at 1080 pixels tall it is 756.
		/// </summary>
		public static float panelAverageTallest = Screen.height * 0.7f;

		/// <summary>
		/// Static cache shared by every lab, keyed by chassis, then by name: the asset name for
		/// bundled variants and the full file path for saved ones. It is created lazily on first
		/// access.
		/// </summary>
		public static Dictionary<Mech.Chassis, Dictionary<string, Variant>> allVariants
		{
			get
			{
				if (_allVariants == null)
				{ _allVariants = new Dictionary<Mech.Chassis, Dictionary<string, Variant>>(); }
				return _allVariants;
			}
		}

		/// <summary>
		/// While a diagram has a subject, the chassis comes from that subject and assignments are
		/// ignored. Otherwise the value is kept in _workingVoidChassis.
		/// </summary>
		public Mech.Chassis workingChassis
		{
			get
			{
				if (diagram != null && diagram.subject != null) { return diagram.subject.chassis; }
				return _workingVoidChassis;
			}
			set
			{
				if (diagram != null && diagram.subject != null) { return; }
				_workingVoidChassis = value;
			}
		}
		/// <summary>
		/// Walks the chassis enum numerically from 0 up to, but not including, Last, skipping
		/// Elemental; this relies on the values being contiguous.
		/// </summary>
		public static void ReadAllVariants()
		{
			for (int i = 0; i < (int)Mech.Chassis.Last; i++)
			{
				if (i == (int)Mech.Chassis.Elemental) { continue; }
				ReadChassisVariants((Mech.Chassis)i);
			}
		}
		/// <summary>
		/// Loads a chassis only once: if the cache already has an entry, nothing is reread, so
		/// files written afterwards are not picked up. The empty dictionary is added first, then
		/// bundled resources and then files fill it. On a duplicate key the first entry wins.
		/// </summary>
		public static void ReadChassisVariants(Mech.Chassis forChassis)
		{
			Dictionary<string, Variant> dic = null;
			allVariants.TryGetValue(forChassis, out dic);
			if (dic == null)
			{
				allVariants.Add(forChassis, new Dictionary<string, Variant>());
				dic = allVariants[forChassis];
				//----------------------------------------------------------
				//Get all resources
				var resources = Resources.LoadAll<TextAsset>("Variants/" + forChassis.ToString());
				foreach (var item in resources)
				{
					VariantMini testVariant_mini = null;
					try
					{
						// Text that fails to parse is swallowed and the asset is simply skipped.
						testVariant_mini = JsonUtility.FromJson<VariantMini>(item.text);
					}
					catch { }
					if (testVariant_mini != null)
					{
						Variant testVariant = (Variant)testVariant_mini;
						testVariant.name = item.name;
						// Bundled variants are named by asset name and marked read-only; variants
						// loaded from files below are not marked.
						testVariant.readOnly = true;
						Variant _existing = null;
						//Check if it already exists
						dic.TryGetValue(item.name, out _existing);
						if (_existing == null)
						{
							dic.Add(item.name, testVariant);
						}
					}
					// The asset is released after parsing, since the variant now holds the parsed
					// values.
					Resources.UnloadAsset(item);
				}

				//----------------------------------------------------------
				//Get all Persistent Data Files

				string _forChassisDir = Application.persistentDataPath + "/variants/" + forChassis.ToString();
				// Creating the folder first keeps GetFiles from throwing on a fresh install.
				if (!Directory.Exists(_forChassisDir)) { Directory.CreateDirectory(_forChassisDir); }
				// Every file in the folder is tried regardless of extension; any that fail to
				// parse are dropped by the catch.
				var filePaths = Directory.GetFiles(_forChassisDir);
				foreach (var filePath in filePaths)
				{
					VariantMini testVariant_mini = null;
					try
					{
						testVariant_mini = JsonUtility.FromJson<VariantMini>(File.ReadAllText(filePath));
					}
					catch { }
					if (testVariant_mini != null)
					{
						Variant _existing = null;
						//Check if it already exists
						dic.TryGetValue(filePath, out _existing);
						if (_existing == null)
						{
							dic.Add(filePath, (Variant)testVariant_mini);
							dic[filePath].name = filePath;
						}
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the variant list for a chassis. Old rows are destroyed at frame end, the cache
		/// is filled, and one clickable row is added per variant.
		/// </summary>
		void VarlistRefill(Mech.Chassis forChassis)
		{
			var font = ZFont.GetByName(mainUI.fonts, "lab_large_green");
			foreach (Transform child in varContent.transform)
			{
				UnityEngine.Object.Destroy(child.gameObject);
			}
			ReadChassisVariants(forChassis);
			//Add new
			Dictionary<string, Variant> dic = null;
			allVariants.TryGetValue(forChassis, out dic);
			// dic cannot be null here because ReadChassisVariants always adds the entry. With no
			// variants at all, an in-memory "Empty" variant is added under a path in the chassis
			// folder; nothing is written to disk here.
			if (dic.Count <= 0)
			{
				Variant emptyVariant = new Variant(forChassis, true);
				string _forChassisDir = Application.persistentDataPath + "/variants/" + forChassis.ToString();
				if (!Directory.Exists(_forChassisDir)) { Directory.CreateDirectory(_forChassisDir); }
				string emptyPath = _forChassisDir + "/Empty.json";
				emptyVariant.name = "Empty";
				dic.Add(emptyPath, emptyVariant);
			}
			// Always true by now, since the empty case above adds an entry.
			if (dic.Count > 0)
				foreach (var item in dic)
				{
					// The label is the key's file name without extension, so
					// ".../Atlas/MyBuild.json" shows "MyBuild", and a resource key "Stock" shows
					// "Stock".
					string name = Path.GetFileNameWithoutExtension(item.Key);
					Image main = CreateImageRect(varContent.rectTransform);
					main.sprite = mainUI.mLabContainer4;
					MechLabLitItem litItem = main.gameObject.AddComponent<MechLabLitItem>();
					litItem.litItemType = MechLabLitItem.LitItemType.Variant;
					litItem.myRef = item.Value;
					RectTransform horiz = main.rectTransform;
					var horizLayout = horiz.gameObject.AddComponent<HorizontalLayoutGroup>();
					horizLayout.childForceExpandHeight = false;
					horizLayout.childForceExpandWidth = false;
					horizLayout.childControlHeight = true;
					horizLayout.childControlWidth = true;
					horizLayout.childAlignment = TextAnchor.MiddleCenter;

					var layoutElement_HORIZ = horiz.gameObject.AddComponent<LayoutElement>();
					layoutElement_HORIZ.preferredHeight = 32f;

					Text text = CreateTextRect(font, horiz);
					text.text = name;
					var le_text = text.gameObject.AddComponent<LayoutElement>();
					Button button = main.gameObject.AddComponent<Button>();
					// Each iteration has its own item, so every button loads its own variant.
					button.onClick.AddListener(() =>
					{
						ResetVariantDiagram(item.Value);

					});
					Image spacer = CreateImageRect(horiz);
					LayoutElement spacerLayout = spacer.gameObject.AddComponent<LayoutElement>();
					// The flexible spacer takes the leftover width, pushing the label to the left.
					spacerLayout.flexibleWidth = 1f;
					// Moving each new row to the top lists the variants in reverse dictionary
					// order.
					main.rectTransform.SetAsFirstSibling();
				}
		}
		/// <summary>
		/// Acts only when a diagram exists and v differs from its subject. The old diagram is
		/// destroyed and v is recorded even when null; with a null v no new diagram or armor UI is
		/// built.
		/// </summary>
		public void ResetVariantDiagram(Variant v)
		{
			if (diagram != null && v != diagram.subject)
			{
				diagram.Destroy();
				Main.lastMechlabVariant = v;
				if (v != null)
				{
					diagram = new MechlabLayoutDiagram(v);
					ArmorUI_Reset();
				}
			}
		}
		/// <summary>
		/// Hides every row that has a blueprint; rows without one are skipped, as in the filter
		/// setters.
		/// </summary>
		public void HideAllStockpileItems()
		{
			if (stockpileUI != null)
				foreach (var item in stockpileUI.items)
				{
					var bp = item.blueprint;
					if (bp != null)
					{
						item.main.gameObject.SetActive(false);
					}
				}
		}
		public void Update()
		{
			diagram.Update();
			stockpileUI.Update();

			#region VariantsList
			// Variant, chassis and loadout panels are shown on Overview only.
			if (page == Page.Overview)
			{
				variantsPanel.gameObject.SetActive(true);
				chassisPanel.gameObject.SetActive(true);
				loadoutPanel.gameObject.SetActive(true);
			}
			else
			{
				variantsPanel.gameObject.SetActive(false);
				chassisPanel.gameObject.SetActive(false);
				loadoutPanel.gameObject.SetActive(false);
			}
			#endregion

			#region ArmorUI
			((armorUI.transform as RectTransform)).localPosition = Vector3.zero;
			// The armor editor is visible only in Armor display mode off the Overview page.
			// SetActive is called only when the visibility differs.
			bool armorUIvisible = (displayType == ItemDisplayType.Armor && page != Page.Overview);
			if(armorUIvisible != armorUI.gameObject.activeInHierarchy) { armorUI.gameObject.SetActive(armorUIvisible); }
			#endregion

			#region Mechlab 3D

			// Screen-space point at the horizontal centre, raised by one eighth of the screen
			// height; on a 1920×1080 screen that is (960, 675).
			Vector3 pos = new Vector3(Screen.width / 2f, (Screen.height / 2f) + (Screen.height * 0.125f));
			mechImg.transform.position = pos;
			// Scaling by deltaTime gives a steady 45 degrees per second about the model's own
			// vertical axis, in the negative direction.
			mechVisual.transform.Rotate(0f, -45f * Time.deltaTime, 0f, Space.Self);

			#endregion

			#region Loadout stats
			// A negative remainder switches to red overweight text; for example, tonnage 50 with
			// 52.5 used gives "Overweight: 2.5 Tons".
			var loadoutWeight = diagram.subject.usedWeight;
			var maxWeight = diagram.subject.tonnage;
			var availableWeight = maxWeight - loadoutWeight;
			mainStats.text = "Mech tonnage: " + diagram.subject.tonnage + " Tons";
			if (availableWeight >= 0f)
			{
				mainStats.color = Color.white;
				mainStats.text += "\nAvailable weight: " + availableWeight.ToString() + " Tons";
			}
			else
			{
				mainStats.color = Color.red;
				mainStats.text += "\nOverweight: " + Math.Abs(availableWeight).ToString() + " Tons";
			}

			var free = diagram.subject.freeCriticalSpace;
			var overfull = diagram.subject.irregularCriticals;
			// The free-criticals line is left out when the count is negative or the criticals are
			// irregular.
			if (free >= 0 && !overfull)
			{
				mainStats.text += ("\n" + diagram.subject.freeCriticalSpace + " criticals free");
			}

			// The text is cleared, then appended to; each missing-part message starts with a
			// newline, so the first one begins on an empty line when there is no overflow message.
			errorStats.text = null;

			if (overfull)
			{
				errorStats.text = "Item overflow: check criticals";
			}
			if (diagram.subject.lifeSupport == null)
			{
				errorStats.text += "\nLife support not installed";
			}
			if (diagram.subject.cockpit == null)
			{
				errorStats.text += "\nCockpit not installed";
			}
			if (diagram.subject.sensors == null)
			{
				errorStats.text += "\nSensors not installed";
			}
			if (diagram.subject.engine == null)
			{
				errorStats.text += "\nEngine not installed";
			}
			if (diagram.subject.gyro == null)
			{
				errorStats.text += "\nGyro not installed";
			}

			string loadoutText = string.Empty;
			// Starts as null so the later check can tell whether any listed equipment was found;
			// += on null simply starts the string.
			string equipmentText = null;
			Critical lastHeatsink = null;
			Critical lastBonusInternal = null;
			Critical lastExtraArmor = null;
			Critical lastCASE = null;
			float heatsinkDissipation = 0f;
			int heatsinkCount = 0;
			int coolantCount = 0;
			int jumpjetCount = 0;
			bool weaponsHaveAdded = false;
			// Only functional criticals are counted. For each kind, the first critical found
			// supplies the name used in the summary.
			foreach (var c in diagram.subject.criticals)
			{
				if (c.functional)
				{
					switch (c.blueprint.specificType)
					{
						case CriticalBlueprint.SpecificType.HeatSink:
							if (lastHeatsink == null) { lastHeatsink = c; }
							// Dissipation sums the absolute customFloat2 of each heat sink
							// critical, and heatsinkCount counts those criticals.
							heatsinkDissipation += Mathf.Abs(c.blueprint.customFloat2);
							heatsinkCount++;
							break;
						case CriticalBlueprint.SpecificType.Special:
							coolantCount++;
							break;
						case CriticalBlueprint.SpecificType.JumpJet:
							jumpjetCount++;
							break;
						case CriticalBlueprint.SpecificType.TargetingComputer:
						case CriticalBlueprint.SpecificType.BAP:
						case CriticalBlueprint.SpecificType.ECM:
						case CriticalBlueprint.SpecificType.C3Master:
						case CriticalBlueprint.SpecificType.C3Slave:
						case CriticalBlueprint.SpecificType.ArtemisFCS:
						case CriticalBlueprint.SpecificType.MASC:
						case CriticalBlueprint.SpecificType.AMS:
						case CriticalBlueprint.SpecificType.TAG:

							equipmentText += ("\n" + c.blueprint.name);
							break;
						case CriticalBlueprint.SpecificType.ModularInternal:
							if (lastBonusInternal == null) { lastBonusInternal = c; }
							break;
						case CriticalBlueprint.SpecificType.ModularArmor:
							if (lastExtraArmor == null) { lastExtraArmor = c; }
							break;
						case CriticalBlueprint.SpecificType.CASE:
							if (lastCASE == null) { lastCASE = c; }
							break;
						default:
							break;
					}
					// The Weapons header is written once, before the first weapon. Each weapon
					// line gets a location code for its part, then a tab and the name; parts
					// outside the switch get no code.
					if (c.blueprint.mechlabItemType == ItemDisplayType.Weapon)
					{
						if (!weaponsHaveAdded)
						{
							weaponsHaveAdded = true;
							loadoutText += "\nWeapons:";
						}
						loadoutText += "\n";
						switch (c.mechPart)
						{
							case Critical.MechPart.Head:
								loadoutText += "H ";
								break;
							case Critical.MechPart.TorsoC:
								loadoutText += "CT";
								break;
							case Critical.MechPart.TorsoL:
								loadoutText += "LT ";
								break;
							case Critical.MechPart.TorsoR:
								loadoutText += "RT";
								break;
							case Critical.MechPart.ArmL:
								loadoutText += "LA";
								break;
							case Critical.MechPart.ArmR:
								loadoutText += "RA";
								break;
							case Critical.MechPart.LegL:
								loadoutText += "LL";
								break;
							case Critical.MechPart.LegR:
								loadoutText += "RL";
								break;
						}
						loadoutText += "\t";
						loadoutText += c.blueprint.name;
						if (c.usingAmmo != null && c.ammoBins != null)
						{
							// The shared scratch dictionary is cleared for each weapon and then
							// counts ammo bins per blueprint. The rounds shown are bins times
							// customInt4, so 3 bins with customInt4 of 20 show "60 rounds".
							tempAmmoDisplayDict.Clear();
							foreach (var item in c.ammoBins)
							{
								if (tempAmmoDisplayDict.ContainsKey(item.blueprint))
								{ tempAmmoDisplayDict[item.blueprint]++; }
								else { tempAmmoDisplayDict.Add(item.blueprint, 1); }
							}
							if (tempAmmoDisplayDict.Values.Count > 0)
							{
								foreach (var item in tempAmmoDisplayDict)
								{
									loadoutText += ("\n\t\t" + item.Key.name + ", " + (item.Value * item.Key.customInt4) + " rounds");
								}
							}
						}
					}
				}
			}
			if (!weaponsHaveAdded) { loadoutText += "\nNo weapons installed"; }
			if (lastBonusInternal != null)
			{
				loadoutText += "\n\n";
				loadoutText += lastBonusInternal.blueprint.name + " structure.";
			}
			else
			{
				loadoutText += "\n\n";
				loadoutText += "NO INTERNALS, THIS IS IMPOSSIBLE ETC.";
			}
			if (lastExtraArmor != null)
			{
				// When a structure line was written, the armor line follows it directly; otherwise
				// a blank line goes first.
				if (lastBonusInternal != null) { loadoutText += "\n"; } else { loadoutText += "\n\n"; }
				loadoutText += "Armor: " + lastExtraArmor.blueprint.name + " (" + diagram.subject.armorTons + " Ton)";
			}
			loadoutText += "\n";
			if (lastHeatsink != null)
			{
				loadoutText += "\n" + heatsinkDissipation + " points of heat dissipation.";
				loadoutText += "\n\t" + heatsinkCount + " " + lastHeatsink.blueprint.name;
				// Pluralises by adding "s" to the heat sink name when there is more than one.
				if (heatsinkCount > 1) { loadoutText += "s"; }
			}
			else { loadoutText += "\nNo heat management."; }

			if (coolantCount > 0)
			{
				loadoutText += "\n" + coolantCount + " coolant pods.";
			}
			loadoutText += "\n";
			if (jumpjetCount > 0)
			{
				loadoutText += "\n" + jumpjetCount + " jumpjets.";
			}
			if (equipmentText != null)
			{
				loadoutText += "\n" + equipmentText;
			}
			if (lastCASE != null)
			{
				loadoutText += "\n";
				loadoutText += lastCASE.blueprint.name + " installed.";
			}
			loadoutStats.text = loadoutText;
			#endregion
		}
		/// <summary>
		/// Lazily created scratch table, reused every frame by Update's ammo tally so no new
		/// dictionary is built per weapon.
		/// </summary>
		Dictionary<CriticalBlueprint, int> tempAmmoDisplayDict
		{
			get
			{
				if (_tempAmmoDisplayDict == null)
				{ _tempAmmoDisplayDict = new Dictionary<CriticalBlueprint, int>(); }
				return _tempAmmoDisplayDict;
			}
		}

		/// <summary>
		/// Builds a transparent header row, 24 units tall, under main and returns it. Children are
		/// laid out left to right in creation order. "Item" is flexible and left-aligned; Tech,
		/// Qty, Tons and Crit are fixed 32-unit, right-aligned columns. There are 24 units of
		/// padding on each side, and each label shows its object name.
		/// </summary>
		public static Image ColumnLabels(Image main, string lblFont = "wepstring_green")
		{
			Image container = CreateImageRect(main.rectTransform);
			container.color = Color.clear;
			LayoutElement container_layoutElement = container.gameObject.AddComponent<LayoutElement>();
			container_layoutElement.flexibleHeight = 0;
			container_layoutElement.preferredHeight = 24f;

			HorizontalLayoutGroup container_horiz = container.gameObject.AddComponent<HorizontalLayoutGroup>();
			container_horiz.childForceExpandWidth = false;
			container_horiz.padding.left = 24;
			container_horiz.padding.right = 24;

			float smCol = 32f;

			//name
			Text name = CreateTextRect(ZFont.GetByName(mainUI.fonts, lblFont), container.rectTransform);
			name.gameObject.name = "Item";
			name.text = name.gameObject.name;
			name.alignment = (TextAnchor.MiddleLeft);
			LayoutElement name_le = name.gameObject.AddComponent<LayoutElement>();
			name_le.flexibleWidth = 1;

			//tech
			Text tech = CreateTextRect(ZFont.GetByName(mainUI.fonts, lblFont), container.rectTransform);
			tech.gameObject.name = "Tech";
			tech.text = tech.gameObject.name;
			tech.alignment = (TextAnchor.MiddleRight);
			LayoutElement tech_le = tech.gameObject.AddComponent<LayoutElement>();
			tech_le.flexibleWidth = 0; tech_le.preferredWidth = smCol;

			//qty
			Text qty = CreateTextRect(ZFont.GetByName(mainUI.fonts, lblFont), container.rectTransform);
			qty.gameObject.name = "Qty";
			qty.text = qty.gameObject.name;
			qty.alignment = (TextAnchor.MiddleRight);
			LayoutElement qty_le = qty.gameObject.AddComponent<LayoutElement>();
			qty_le.flexibleWidth = 0; qty_le.preferredWidth = smCol;

			//tons
			Text tons = CreateTextRect(ZFont.GetByName(mainUI.fonts, lblFont), container.rectTransform);
			tons.gameObject.name = "Tons";
			tons.text = tons.gameObject.name;
			tons.alignment = (TextAnchor.MiddleRight);
			LayoutElement tons_le = tons.gameObject.AddComponent<LayoutElement>();
			tons_le.flexibleWidth = 0; tons_le.preferredWidth = smCol;

			//crit
			Text crit = CreateTextRect(ZFont.GetByName(mainUI.fonts, lblFont), container.rectTransform);
			crit.gameObject.name = "Crit";
			crit.text = crit.gameObject.name;
			crit.alignment = (TextAnchor.MiddleRight);
			LayoutElement crit_le = crit.gameObject.AddComponent<LayoutElement>();
			crit_le.flexibleWidth = 0; crit_le.preferredWidth = smCol;
			return container;
		}

		public partial class ItemStockpileUI
		{
			public Image main;
			public Image listColumnLabels;
			public Image tabs;
			public Image vault;
			public ScrollRect scroll;
			public Image scrollContent;
			public MechLab mechLab;
			LinkedList<CriticalLabItem> _items;
			CriticalBlueprint.Tech lastTekSort;
			CriticalBlueprint.Filter _filters;
		}
	}
}
