/*
 * Reads satellite map entries from the game's reader archive and turns them into SatMap objects
 * with sprites. It then builds UI images for them, grouped under one parent per area. ReaderSatMap
 * and SatMap convert implicitly in both directions, copying name, bitmap, offset and mpp, and a
 * null converts to null. LoadSatmaps fills the static satMaps table keyed by name and the
 * satmapParents table keyed by area index, and it leaves every area parent inactive. It
 * dereferences Main.reader and MainUI.mainUI's texture manifest directly.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Linq;
using Mech3DotNet.Reader;
using Mech3DotNet;

public class ReaderSatMap {
	public string name;
	public string bitmap;
	public float mpp;
	public Vector3 offset;

	/// <summary>
	/// Conversion from ReaderSatMap to SatMap.
	/// </summary>
	/// <param name="r">The ReaderSatMap</param>
	public static implicit operator SatMap(ReaderSatMap r) {
		SatMap sm = null;
		if(r != null)
		sm = new SatMap() {
				bitmap = r.bitmap,
				name = r.name,
				offset = r.offset,
				mpp = r.mpp
			};
		return sm;
	}
	
}

public class SatMap {
	public enum SatMapType { Large, Small }
	public int areaIndex = 0;
	public SatMapType sizeType = SatMapType.Large;
	public string name;
	public string bitmap;
	public Vector3 offset;
	public float mpp;
	public Sprite mapSprite;

	/// <summary>
	/// Literal for taking a SatMap and turning it into a ReaderSatMap.
	/// </summary>
	/// <returns>The map.</returns>
	/// <param name="r">The SatMap</param>
	public static implicit operator ReaderSatMap(SatMap r) {
		ReaderSatMap rs = null;
		if(r != null) {
			rs = new ReaderSatMap() {
				bitmap = r.bitmap,
				name = r.name,
				offset = r.offset,
				mpp = r.mpp
			};
		}
		return rs;
	}

	public static Dictionary<int, RectTransform> satmapParents {
		get {
			if(_satmapParents == null) {
				_satmapParents = new Dictionary<int, RectTransform>();
			}
			return _satmapParents;
		}
	}

	public static Dictionary<string, SatMap> satMaps {
		get {
			if(_satMaps == null) {
				_satMaps = new Dictionary<string, SatMap>();
			}
			return _satMaps;
		}
	}
	static Dictionary<int, RectTransform> _satmapParents;
	static Dictionary<string, SatMap> _satMaps;

	public static MainUI ui {
		get {
			return MainUI.mainUI;
		}
	}

	public static void LoadSatmaps() {
		ReaderDeserializer rd = new ReaderDeserializer();
		// Offsets are stored as three floats, so a struct converter for Vector3 is registered
		// before reading.
		rd.AddConverter(new ToStruct<Vector3>(typeof(float), typeof(float), typeof(float)));
		Dictionary<string, ReaderData> data = Readers.ReadMW(Main.reader.mech3ZbdLocation + "/reader.zbd", rd);
		ReaderData rdData = data["maps.zrd"];

		// Takes the first element under "maps" and maps each entry onto ReaderSatMap fields.
		List<ReaderSatMap> aMaps = rdData / "maps" / 0 / ReaderConvert.MapClass<ReaderSatMap>();
		foreach(ReaderSatMap map in aMaps) {
			// The implicit conversion to SatMap happens here. Dictionary.Add throws on a repeated
			// name, which includes names already loaded by an earlier call.
			satMaps.Add(map.name, map);
		}

		foreach(SatMap s in satMaps.Values) {
			Texture2D t = ZTexture.GetTexture(MainUI.mainUI.manifestTextures, s.bitmap);
			t.wrapMode = TextureWrapMode.Clamp;
			// The pivot is the top-left corner and there are 1/|mpp| pixels per unit. For example,
			// mpp 4 gives 0.25 pixels per unit, so one pixel spans 4 units.
			s.mapSprite = Sprite.Create(t, new Rect(0f, 0f, t.width, t.height), new Vector2(0, 1f), 1f / Mathf.Abs(s.mpp));

			if(s.name.Contains("_small")) {
				s.sizeType = SatMapType.Small;
			}


			// The area index comes from the name prefix: c1 to c3 give 1 to 3, c4 gives 4 except
			// c4m4 to c4m6 which give 5, t1 gives 6, and anything else gives 0. Names shorter than
			// three characters keep the default 0.
			if(s.name.Length >= 3) {
				string areaString = s.name.Substring(0, 2);
				switch(areaString) {
					case "c1":
					s.areaIndex = 1;
					break;
					case "c2":
					s.areaIndex = 2;
					break;

					case "c3":
					s.areaIndex = 3;
					break;

					case "c4":
					switch(s.name.Substring(0, 4)) {
							case "c4m4":
							case "c4m5":
							case "c4m6":
							s.areaIndex = 5;
							break;
							default:
							s.areaIndex = 4;
							break;
						}
						break;

					case "t1":
						s.areaIndex = 6;
						break;

					default:
						s.areaIndex = 0;
						break;
				}
			}

			// When no MainUI exists, sprites and area indices are still set but no images are
			// built.
			if(ui != null) {
				Image i = MainUI.CreateImageRect(ui.transform);
				i.rectTransform.pivot = new Vector2(0f, 1f);
				i.sprite = s.mapSprite;
				MainUI.SetRectSizeToSprite(i);
				// Negated x and z become the UI position. For example, offset (100, 0, 50) places
				// the image at (-100, 50).
				i.rectTransform.localPosition = new Vector3(-s.offset.x, s.offset.z, 0f);
				i.rectTransform.localScale = Vector3.one * s.mpp;
				RectTransform areaParent = null;
				// An area's empty parent is created at zero position the first time that index
				// appears, and later maps of the area reuse it.
				satmapParents.TryGetValue(s.areaIndex, out areaParent);
				if(areaParent == null) {
					areaParent = MainUI.CreateEmptyRect(ui.transform);
					areaParent.localPosition = Vector3.zero;
					satmapParents.Add(s.areaIndex, areaParent);
					areaParent.gameObject.name = "Area " + s.areaIndex;
				}
				i.rectTransform.SetParent(areaParent);

				// Small variants start hidden.
				if(s.sizeType == SatMapType.Small) {
					i.rectTransform.gameObject.SetActive(false);
				}
			}


		}

		// Every area starts hidden, so a caller must activate the area it wants to show.
		foreach(RectTransform rt in satmapParents.Values) {
			rt.gameObject.SetActive(false);
		}
	}
}
