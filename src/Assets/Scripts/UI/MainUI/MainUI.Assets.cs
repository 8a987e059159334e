/*
 * Lazily builds and caches the sprites, materials and HUD helpers the main UI needs, so each one
 * is made on first access and reused afterwards. Sprites are cut from textures looked up by name
 * in mainUI.manifestTextures, and materials come from shaders found by name. The HUD widgets are
 * built from Main.reader.playerMech. The stage setter plays sounds and switches the background and
 * swipe colors when the stage changes, and it resets timer. FillMissionDropDown scans the current
 * world's zbd folder for reader files and writes the selected one into reader's settings.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

public partial class MainUI : MonoBehaviour
{
   #region =============================================[[[ UI Assets ]]]
   #region ------------------------------------------------------ Sprites
   /// <summary>
   /// Built once: the whole texture becomes a sprite with a centered pivot, 100 pixels per unit, no
   /// extrusion and a FullRect mesh. Later gets return the cached sprite for as long as the backing
   /// field is non-null.
   /// </summary>
   public Sprite sprite_UI_cursorOrange
   {
      get
      {
         if(_sprite_UI_cursorOrange == null)
         {
            Texture2D lTexture = ZTexture.GetTexture(mainUI.manifestTextures, "cursor_circle_orange");
            _sprite_UI_cursorOrange = Sprite.Create(lTexture, new Rect(0, 0, lTexture.width, lTexture.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
         }

         return _sprite_UI_cursorOrange;
      }
   }

   public Sprite sprite_hud_weapon_chain
   {
      get
      {
         if(_sprite_hud_weapon_chain == null)
         {
            Texture2D lTexture = ZTexture.GetTexture(mainUI.manifestTextures, "hud_weapon_chain");
            _sprite_hud_weapon_chain = Sprite.Create(lTexture, new Rect(0, 0, lTexture.width, lTexture.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
         }

         return _sprite_hud_weapon_chain;
      }
   }

   /// <summary>
   /// These four getters keep no field of their own; each call asks cachedSprites for the same
   /// texture with a different border. Unity orders borders left, bottom, right, top, so (7,0,7,0)
   /// slices only the sides and (0,0,0,0) gives no slicing.
   /// </summary>
   public Sprite mLabContainer1
   {
      get
      {
         return cachedSprites.GetByName("lab_text_glow", new Vector4(22, 22, 22, 22));
      }
   }
   public Sprite mLabContainer2
   {
      get
      {
         return cachedSprites.GetByName("lab_text_glow", new Vector4(10, 10, 10, 10));
      }
   }       
   public Sprite mLabContainer3
   {
      get
      {
         return cachedSprites.GetByName("lab_text_glow", new Vector4(7, 0, 7, 0));
      }
   }
   public Sprite mLabContainer4
   {
      get
      {
         return cachedSprites.GetByName("lab_text_glow", new Vector4(0, 0, 0, 0));
      }
   }

   public Sprite sprite_lab_togglel_green
   {
      get
      {
         if(_sprite_lab_togglel_green == null)
         {
            Texture2D lTexture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_togglel_green");
            _sprite_lab_togglel_green = Sprite.Create(lTexture, new Rect(0, 0, lTexture.width, lTexture.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
            // Clamp is set on the sprite's underlying texture, so edge pixels are not sampled from
            // the opposite side when the image is stretched.
            _sprite_lab_togglel_green.texture.wrapMode = TextureWrapMode.Clamp;
         }

         return _sprite_lab_togglel_green;
      }
   }

   public Sprite sprite_lab_toggler_green
   {
      get
      {
         if(_sprite_lab_toggler_green == null)
         {
            Texture2D lTexture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_toggler_green");
            _sprite_lab_toggler_green = Sprite.Create(lTexture, new Rect(0, 0, lTexture.width, lTexture.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
            _sprite_lab_toggler_green.texture.wrapMode = TextureWrapMode.Clamp;
         }

         return _sprite_lab_toggler_green;
      }
   }

   public Sprite sprite_arrowdnmp_normal
   {
      get
      {
         if(_sprite_arrowdnmp_normal == null)
         {
            Texture2D lTexture = ZTexture.GetTexture(mainUI.manifestTextures, "arrowdnmp_normal");
            _sprite_arrowdnmp_normal = Sprite.Create(lTexture, new Rect(0, 0, lTexture.width, lTexture.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
         }

         return _sprite_arrowdnmp_normal;
      }
   }

   public Sprite sprite_dropDownGraphic1
   {
      get
      {
         if(_dropDownGraphic1 == null)
         {
            Texture2D lTexture = ZTexture.GetTexture(mainUI.manifestTextures, "c_btn");
            // A 3-pixel border on every side keeps the corners at 3 px in a sliced Image while the
            // middle stretches.
            Vector4 lBorder = new Vector4(3, 3, 3, 3);
            _dropDownGraphic1 = Sprite.Create(lTexture, new Rect(0, 0, lTexture.width, lTexture.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect, lBorder);
         }

         return _dropDownGraphic1;
      }
   }

   public Sprite sprite_dropDownGraphic2
   {
      get
      {
         if(_dropDownGraphic2 == null)
         {
            Texture2D lTexture = ZTexture.GetTexture(mainUI.manifestTextures, "c_btn_h");
            Vector4 lBorder = new Vector4(3, 3, 3, 3);
            _dropDownGraphic2 = Sprite.Create(lTexture, new Rect(0, 0, lTexture.width, lTexture.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect, lBorder);
         }

         return _dropDownGraphic2;
      }
   }
   #endregion
   #region ------------------------------------------------------ Materials
   /// <summary>
   /// Each material is created once per MainUI instance, and every caller of the property shares
   /// the same Material.
   /// </summary>
   public Material radarMat
   {
      get
      {
         if(_radarMat == null)
         {
            _radarMat = new Material(Shader.Find("UnMech3/UI/RadarShader"));
         }
        
         return _radarMat;
      }

   }

   public Material radarMaskMat
   {
      get
      {
         if(_radarMaskMat == null)
         {
            _radarMaskMat = new Material(Shader.Find("UnMech3/UI/RadarMaskShader"));
         }
        
         return _radarMaskMat;
      }
   }

  public Material targetingTriangleMat
   {
      get
      {
         if(_targetingTriangleMat == null)
         {
            _targetingTriangleMat = new Material(Shader.Find("UnMech3/UI/TargetingShader"));
         }
        
         return _targetingTriangleMat;
      }

   }
   #endregion
   #endregion
   #region =============================================[[[ bogus ]]]
   /// <summary>
   /// Static, so one texture is shared by all MainUI instances. The "as" cast yields null if the
   /// Resources asset is not a Texture2D, and in that case the load is tried again on the next
   /// access.
   /// </summary>
   public static Texture2D bogus
   {
      get
      {
         if(_bogus == null)_bogus = Resources.Load("Bogus") as Texture2D;
         return _bogus;
      }
   }
   #endregion

   #region ================================================[[[ Stages ]]]
   public Stage stage
   {
      set
      {
         // Side effects run only on a real change; setting the current stage again just reassigns
         // it.
         if(value != _stage)
         {
            switch(value)
            {
               case Stage.PrepareLaunch:
               {
                  swipeMat.SetColor(mat_swipeColor, Color.black);
                  // The takeoff sound is loaded once and kept in takeOff. If the load returns
                  // null, nothing plays and the load is retried the next time the stage enters
                  // PrepareLaunch.
                  if(takeOff == null)
                  {
                     takeOff  = Mech.QuickSoundLoad("snd_m7takeoff", "SETS/c4");
                  }
                  if(takeOff != null) AudioSource.PlayClipAtPoint(takeOff.clip, Camera.main.transform.position);
               }
               break;

               case Stage.InGame:
               {
                  commonBG.color = Color.clear;
               }
               break;

               case Stage.MultiplayerLobby_Goto:
               case Stage.Main_GoTo:
               {
                  commonBG.color = Color.white;
               }
               break;

               // MultiplayerSetup_Goto and Main, like any stage not listed, only reset timer
               // below.
               case Stage.MultiplayerSetup_Goto:
               break;

               case Stage.Main:
               break;
            }
            // timer restarts at 0 on every stage change, so elapsed time is measured from the most
            // recent switch.
            timer = 0f;
         }
         _stage = value;
      }
      get
      {
         return _stage;
      }
   }
   #endregion

   /// <summary>
   /// Does nothing when dropDownMission is null; otherwise it replaces all existing options.
   /// </summary>
   void FillMissionDropDown()
   {
      if(dropDownMission != null)
      {
         dropDownMission.ClearOptions();
         List<Dropdown.OptionData> lData = new List<Dropdown.OptionData>();

         // Lists files in <mech3GameLocation>/zbd/<cWorld>; Directory.GetFiles does not promise
         // any order, so the dropdown follows the file system's order.
         string[] lFiles = Directory.GetFiles(reader.mech3GameLocation + "/zbd/" + reader.cWorld);
         for(int i = 0; i < lFiles.Length; i++)
         {
            string s = lFiles[i];
            s = Path.GetFileNameWithoutExtension(lFiles[i]);
            // The prefix check ignores case and needs more than 6 characters: "reader1" is kept,
            // while "reader" alone is dropped.
            if(s.Length > 6 && s.Substring(0, 6).ToLowerInvariant() == "reader")
            {
               bool lShow = true;
               // Whatever cWorld is, names containing "readeria" or "readermp" are hidden; this
               // Contains test is case-sensitive, unlike the prefix check.
               if(reader.cWorld == "t1")
               {
                  if(s.Contains("readeria") || s.Contains("readermp")) lShow = false;
               }

               else
               {
                  if(s.Contains("readeria") || s.Contains("readermp")) lShow = false;
               }

               if(lShow)
               {
                  Dropdown.OptionData dataItem = new Dropdown.OptionData(s);
                  lData.Add(dataItem);
               }
            }
         }
         dropDownMission.AddOptions(lData);
         // Copies the currently selected option's text into both mission and cMap. The lookup
         // needs at least one option in the list.
         reader.quickSettings.mission = dropDownMission.options[dropDownMission.value].text;
         reader.cMap = dropDownMission.options[dropDownMission.value].text;
      }
   }

   #region =========================/===============/========[[[ Fonts ]]]

   #region ------------------------------------------------------ Bank
   /// <summary>
   /// Created empty on first access and filled by callers; the same dictionary is returned
   /// afterwards.
   /// </summary>
   public Dictionary<string, ZFont> fonts
   {
      get
      {
         if(_fonts == null)
         {
            _fonts = new Dictionary<string, ZFont>();
         }
         return _fonts;
      }
   }
   #endregion
   #endregion

   #region =================================================[[[ Main ]]]
   /// <summary>
   /// Forwards to the static Main.reader, so every MainUI reads the same Main.
   /// </summary>
   public Main reader
   {
      get {return Main.reader; }
   }
   #endregion

   #region =====================================[[[ Reticle Zoom UI ]]]
   public ReticleZoom retZoom
   {
      get
      {
         // Unity's null check also treats a destroyed component as null, so a new "Zoom camera"
         // object is created if the old one was destroyed.
         if(_retZoom == null)
         {
            GameObject lGo = new GameObject("Zoom camera");
            _retZoom = lGo.AddComponent<ReticleZoom>();
         }
         return _retZoom;
      }
   }
   #endregion

   #region ========================================[[[ Targeting UI ]]]
   public TargetingTriangle targeting
   {
      get
      {
         // Returns null until playerMech exists. The setter lets callers replace the widget, or
         // clear it so the next get rebuilds it for the current playerMech.
         if(_targeting == null && Main.reader.playerMech != null)
         {
            _targeting = new TargetingTriangle(Main.reader.playerMech);
         }
    
         return _targeting;
      }
      set
      {
         _targeting = value;
      }
   }

   public SpeedMeter speedMeter
   {
      get
      {
         // Same rule as targeting: built only once a player mech is present.
         if(_speedMeter == null && Main.reader.playerMech != null)
         {
            _speedMeter = new SpeedMeter(Main.reader.playerMech);
         }
    
         return _speedMeter;
      }
      set
      {
         _speedMeter = value;
      }
   }

   public HeatBar heatBar
   {
      get
      {
         // Same rule as targeting: null until playerMech is set, and rebuilt after the field is
         // cleared.
         if(_heatBar == null && Main.reader.playerMech != null)
         {
            _heatBar = new HeatBar(Main.reader.playerMech);
         }
    
         return _heatBar;
      }
      set
      {
         _heatBar = value;
      }
   }
   #endregion
}
