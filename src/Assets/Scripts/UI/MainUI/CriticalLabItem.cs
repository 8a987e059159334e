/*
 * Backs the mech lab's list entries and its sprite loading. CriticalLabItem wraps a component that
 * is either an installed Critical or a CriticalBlueprint, and its properties type-test it to get
 * weight, crit counts, name and blueprint. Each frame, Update eases the entry's height toward a
 * target set by its storage, the lab page and the display type, then updates its count, tonnage
 * and label colours. CachedSprites keeps sprites made from manifest textures, keyed by name plus
 * border, so repeated lookups reuse one sprite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class MainUI : MonoBehaviour
{
	public partial class CriticalLabItem
	{
		public enum Storage
		{
			Installed,
			Stockpile
		}

		/// <summary>
		/// Row heights: minSize is the height of one crit slot, itemSpacing is the gap between
		/// slots, and maxSize is the expanded height, which Update recomputes for installed items.
		/// </summary>
		public struct ItemTabSizes
		{
			public float minSize;

			public float maxSize;

			public float itemSpacing;

			public ItemTabSizes(float sizeMin, float sizeMax, float spacing)
			{
				minSize = sizeMin;
				maxSize = sizeMax;
				itemSpacing = spacing;
			}
		}

		/// <summary>
		/// Caches the parent container only when it is a MLDiagramPart, so a lookup that fails is
		/// tried again on the next access.
		/// </summary>
		public MLDiagramPart panel
		{
			get
			{
				if (_panel == null && parentContainer != null && parentContainer is MLDiagramPart)
				{
					_panel = parentContainer as MLDiagramPart;
				}
				return _panel;
			}
		}

		/// <summary>
		/// Uses the diagram part's own rect when there is one, otherwise the container itself if it
		/// is a RectTransform, otherwise null.
		/// </summary>
		private RectTransform parentContainerRect
		{
			get
			{
				if (panel != null)
				{
					return panel.main.rectTransform;
				}
				RectTransform result = null;
				if (parentContainer != null && parentContainer is RectTransform)
				{
					result = parentContainer as RectTransform;
				}
				return result;
			}
		}

		private bool parentAllowsFatCriticals
		{
			get
			{
				if (panel != null)
				{
					return panel.owner.fatCriticalDisplay;
				}
				return false;
			}
		}

		/// <summary>
		/// Both branches give the value of fatCritical, because the first branch is taken only when
		/// fatCritical is already true.
		/// </summary>
		private bool fAllowFatCriticals
		{
			get
			{
				if (parentAllowsFatCriticals && fatCritical)
				{
					return parentAllowsFatCriticals;
				}
				return fatCritical;
			}
		}

		public float weight
		{
			get
			{
				if (component != null)
				{
					if (component is Critical)
					{
						return (component as Critical).weight;
					}
					if (component is CriticalBlueprint)
					{
						return (component as CriticalBlueprint).weight;
					}
					return 0f;
				}
				return 0f;
			}
		}

		public CriticalBlueprint blueprint
		{
			get
			{
				if (component != null)
				{
					if (component is CriticalBlueprint)
					{
						return component as CriticalBlueprint;
					}
					if (component is Critical)
					{
						return (component as Critical).blueprint;
					}
					return null;
				}
				return null;
			}
		}

		public Critical critical
		{
			get
			{
				if (component != null)
				{
					if (component is Critical)
					{
						return component as Critical;
					}
					return null;
				}
				return null;
			}
		}

		/// <summary>
		/// An installed Critical counts its crits only while it sits in a diagram part; outside one
		/// it reports 0.
		/// </summary>
		public int crits
		{
			get
			{
				if (component != null)
				{
					if (component is Critical)
					{
						Critical critical = component as Critical;
						if (panel != null)
						{
							return critical.criticals;
						}
						return 0;
					}
					if (component is CriticalBlueprint)
					{
						return (component as CriticalBlueprint).critsTotal;
					}
					return 0;
				}
				return 0;
			}
		}

		/// <summary>
		/// Counts the slots the blueprint needs in this part and variant. Split modular
		/// customizable parts always count as one slot, so the row takes one slot per placed piece.
		/// </summary>
		public int factoryCrits
		{
			get
			{
				if (component != null)
				{
					if (component is Critical)
					{
						Critical critical = component as Critical;
						if (panel != null)
						{
							if (critical.blueprint.isSplitModularCustomizable)
							{
								return 1;
							}
							return blueprint.CriticalsNeeded(panel.part, critical.ownerVariant);
						}
						return 0;
					}
					if (component is CriticalBlueprint)
					{
						return (component as CriticalBlueprint).critsTotal;
					}
					return 0;
				}
				return 0;
			}
		}

		public string componentName
		{
			get
			{
				if (component != null)
				{
					if (component is Critical)
					{
						return (component as Critical).blueprint.name;
					}
					if (component is CriticalBlueprint)
					{
						return (component as CriticalBlueprint).name;
					}
					return "????";
				}
				return "????";
			}
		}

		public MechLab mechLab => mainUI.mechLab;

		/// <summary>
		/// The toggle mirrors one bit of the critical's group flags and sets or clears only that
		/// bit, so other groups are left as they were. It has a fixed width of 16 and starts
		/// hidden.
		/// </summary>
		private Toggle GroupToggle(Critical.Group forGroup, RectTransform parent)
		{
			UnityEngine.UI.Toggle toggle = mainUI.toggle1;
			toggle.transform.SetParent(parent);
			toggle.isOn = ((critical.group & forGroup) != 0);
			toggle.onValueChanged.AddListener(delegate
			{
				if (toggle.isOn)
				{
					critical.group |= forGroup;
				}
				else
				{
					critical.group &= ~forGroup;
				}
			});
			LayoutElement layoutElement = toggle.gameObject.AddComponent<LayoutElement>();
			layoutElement.preferredWidth = 16f;
			layoutElement.flexibleWidth = 0f;
			toggle.gameObject.SetActive(value: false);
			return toggle;
		}

		/// <summary>
		/// None means the drop was rejected, so only the error sound plays. Otherwise the item is
		/// removed from the diagram's list, given a removal component, and the target part is
		/// rearranged around the moved critical.
		/// </summary>
		private void RelocateCritical(Critical.MechPart movedTo)
		{
			if (movedTo != Critical.MechPart.None)
			{
				critical.mechPart = movedTo;
				mainUI.mechLab.diagram.items.Remove(this);
				main.gameObject.AddComponent<MechlabItemRemoval>();
				mechLab.diagram.ArrangeCriticals(critical.mechPart, critical);
				UIaudio.pitch = 0.75f;
				UIaudio.clip = mechlab_select.clip;
				UIaudio.Play();
			}
			else
			{
				UIaudio.pitch = 1f;
				UIaudio.clip = mechlab_error.clip;
				UIaudio.Play();
			}
		}

		public Color allLabelsColor
		{
			set
			{
				label.color = value;
				crt.color = value;
				qty.color = value;
				ton.color = value;
			}
		}

		/// <summary>
		/// sizeLerp moves 4 units per second, so it goes fully between 0 and 1 in about a quarter
		/// of a second.
		/// </summary>
		public void Update()
		{
			if (fAllowFatCriticals)
			{
				sizeLerp = Mathf.MoveTowards(sizeLerp, 1f, Time.deltaTime * 4f);
			}
			else
			{
				sizeLerp = Mathf.MoveTowards(sizeLerp, 0f, Time.deltaTime * 4f);
			}
			float speed = 4f;
			if (mechLab != null)
			{
				switch (storage)
				{
				case Storage.Stockpile:
				{
					float targetHeight = 0f;
					// Stockpile rows shrink to one slot under the Armor display and are fully
					// expanded otherwise.
					targetHeight = ((mechLab.displayType != MechLab.ItemDisplayType.Armor) ? minMaxHeight.maxSize : minMaxHeight.minSize);
					// The step scales with maxSize, so a full collapse or expand takes about 0.25
					// s whatever the row's size.
					height = Mathf.MoveTowards(height, targetHeight, Time.deltaTime * speed * minMaxHeight.maxSize);
					if (blueprint != null)
					{
						if (blueprint.AllowedInPart(mechLab.diagram.mechPart, mechLab.diagram.subject))
						{
							// A jump jet that the part allows is still greyed out when the mech's
							// weight is outside customInt1 to customInt2, inclusive.
							if (blueprint.specificType == CriticalBlueprint.SpecificType.JumpJet && (mechLab.diagram.subject.mechWeight < blueprint.customInt1 || mechLab.diagram.subject.mechWeight > blueprint.customInt2))
							{
								label.color = textColorGray;
							}
							else
							{
								label.color = textColorGreen;
							}
						}
						else
						{
							label.color = textColorGray;
						}
					}
					break;
				}
				case Storage.Installed:
				{
					float targetHeight = 0f;
					switch (mechLab.page)
					{
					// On the Groups page only weapon types keep a one-slot row; everything else
					// targets 0 and ends up hidden.
					case MechLab.Page.Groups:
						switch (blueprint.specificType)
						{
						case CriticalBlueprint.SpecificType.Laser:
						case CriticalBlueprint.SpecificType.ParticleCannon:
						case CriticalBlueprint.SpecificType.PlasmaCannon:
						case CriticalBlueprint.SpecificType.GaussCannon:
						case CriticalBlueprint.SpecificType.BulletCannon:
						case CriticalBlueprint.SpecificType.MissileLauncher:
							targetHeight = minMaxHeight.minSize;
							break;
						}
						break;
					default:
						switch (mechLab.displayType)
						{
						// The Armor display shows only modular armour, at one slot. Every other
						// installed item targets 0.
						case MechLab.ItemDisplayType.Armor:
							if (blueprint.specificType == CriticalBlueprint.SpecificType.ModularArmor)
							{
								targetHeight = minMaxHeight.minSize;
							}
							break;
						default:
							targetHeight = minMaxHeight.maxSize;
							break;
						}
						break;
					}
					height = Mathf.MoveTowards(height, targetHeight, Time.deltaTime * speed * minMaxHeight.maxSize);
					// A row is active only while its height is above zero. This check runs after
					// the easing, so a collapsing row stays visible until it reaches 0.
					if (height > 0f)
					{
						main.gameObject.SetActive(value: true);
						float fullHeight = minMaxHeight.minSize;
						// Uses the larger of the two counts. For example, with minSize 20, spacing
						// 2 and 3 crits: 20 + 20·2 + 2·2 = 64.
						int critCount = Math.Max(factoryCrits, crits);
						if (critCount > 1)
						{
							fullHeight += minMaxHeight.minSize * (float)(critCount - 1) + minMaxHeight.itemSpacing * (float)(critCount - 1);
						}
						// Stores the expanded height, which is both the next frame's target and
						// the scale for its easing speed.
						minMaxHeight.maxSize = fullHeight;
						switch (critical.blueprint.specificType)
						{
						case CriticalBlueprint.SpecificType.ModularArmor:
						case CriticalBlueprint.SpecificType.ModularInternal:
							ton.text = null;
							break;
						default:
							ton.text = critical.weight.ToString();
							break;
						}
						string text = critCount.ToString();
						switch (critical.blueprint.specificType)
						{
						// Heat sinks that belong to the engine show no count.
						case CriticalBlueprint.SpecificType.HeatSink:
							if (critical.engineHeatsink || critical.engineStoredHeatsink || critical.extraEngineHeatsink)
							{
								text = null;
							}
							break;
						case CriticalBlueprint.SpecificType.ModularArmor:
						case CriticalBlueprint.SpecificType.ModularInternal:
						{
							// Modular pieces show the crits they use in this part and hide the
							// count when it is zero.
							int usedCrits = critical.CriticalsUsedOnPart(critical.mechPart);
							if (usedCrits > 0)
							{
								text = usedCrits.ToString();
							}
							else
							{
								text = null;
							}
							break;
						}
						}
						crt.text = text;
						switch (blueprint.specificType)
						{
						case CriticalBlueprint.SpecificType.HeatSink:
							// Engine heat sinks turn green only when unstored. Other heat sinks
							// keep their current colours.
							if (critical.engineHeatsink)
							{
								if (critical.unstoredEngineHeatsink)
								{
									allLabelsColor = textColorGreen;
								}
								else
								{
									allLabelsColor = textColorGray;
								}
							}
							break;
						case CriticalBlueprint.SpecificType.Engine:
							// An engine reads green only in the centre torso part.
							if (panel.part == Critical.MechPart.TorsoC)
							{
								allLabelsColor = textColorGreen;
							}
							else
							{
								allLabelsColor = textColorGray;
							}
							break;
						case CriticalBlueprint.SpecificType.GaussCannon:
						case CriticalBlueprint.SpecificType.BulletCannon:
						case CriticalBlueprint.SpecificType.MissileLauncher:
							// Ammo-fed weapons are shown yellow when no ammo is assigned.
							if (critical.usingAmmo != null)
							{
								allLabelsColor = textColorGreen;
							}
							else
							{
								allLabelsColor = textColorYellow;
							}
							break;
						}
					}
					else
					{
						main.gameObject.SetActive(value: false);
					}
					break;
				}
				}
			}
			// Applied every frame, even with no mech lab, so the rect always matches the current
			// height.
			main.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
		}
	}

	public class CachedSprites
	{
		public class CachedSprite
		{
			public Sprite sprite;

			public string name;
		}

		/// <summary>
		/// A linked list searched in order, so each lookup costs time linear in the number of
		/// cached sprites.
		/// </summary>
		private LinkedList<CachedSprite> _sprites;

		public LinkedList<CachedSprite> sprites
		{
			get
			{
				if (_sprites == null)
				{
					_sprites = new LinkedList<CachedSprite>();
				}
				return _sprites;
			}
		}

		public Sprite GetByName(string textureName)
		{
			// Looks up the sprite with no borders.
			return GetByName(textureName, new Vector4(0f, 0f, 0f, 0f));
		}

		public Sprite GetByName(string textureName, Vector4 borders)
		{
			Sprite sprite = null;
			foreach (CachedSprite cached in sprites)
			{
				// Name and border must both match, so one texture used with different borders is
				// cached as separate sprites.
				if (cached.name == textureName && cached.sprite.border == borders)
				{
					sprite = cached.sprite;
					break;
				}
			}
			if (sprite == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, textureName);
				if (textureName != null)
				{
					CachedSprite cachedSprite = new CachedSprite();
					// The sprite covers the whole texture, with its pivot at the centre, 100
					// pixels per unit and a full-rect mesh. The given borders allow 9-slice use.
					cachedSprite.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f, 0u, SpriteMeshType.FullRect, borders);
					cachedSprite.name = textureName;
					sprites.AddLast(cachedSprite);
					sprite = cachedSprite.sprite;
				}
			}
			return sprite;
		}
	}
}
