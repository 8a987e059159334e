/*
 * Builds and refreshes one mech part's panel in the mechlab layout diagram: a container holding a
 * title strip with the part name and its used/total critical space. The constructor wires the
 * strip's title to select this part on the owning diagram. Update, called repeatedly, rewrites the
 * count from the current subject's free critical space and highlights the strip while its part is
 * the diagram's selected part. CriticalLabItem holds the text, toggles and sizing state of one
 * item row.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public partial class MainUI : MonoBehaviour
{
  //
  // class: MLDiagramPart
  //
  public partial class MLDiagramPart
  {
    // Constructors

    public MLDiagramPart( MechlabLayoutDiagram ownr, RectTransform colParent, float height, string title, Critical.MechPart prt )
    {
      owner = ownr;
      part = prt;
      main = CreateImageRect( colParent );
      main.sprite = mainUI.mLabContainer2;
      main.type = Image.Type.Sliced;
      // In HD mode the panel gets a gray backing; other modes leave it transparent.
      if( owner.diagramMode == MechlabLayoutDiagram.DiagramMode.HD )
      {
        main.color = Color.gray;
      }
      else
      {
        main.color = Color.clear;
      }
      VerticalLayoutGroup vertLayout = main.gameObject.AddComponent<VerticalLayoutGroup>();
      // With child heights neither controlled nor force-expanded, children such as the title strip
      // keep the sizes set on them instead of being stretched to fill the panel.
      vertLayout.childForceExpandHeight = false; vertLayout.childControlHeight = false;
      vertLayout.padding.left = 24; vertLayout.padding.right = 24;
      vertLayout.spacing = 2;
      LayoutElement layoutElement = main.gameObject.AddComponent<LayoutElement>();
      // The layout reserves at least the requested height for this part even when it holds few
      // items.
      layoutElement.minHeight = height;

      underTitle = MainUI.CreateImageRect( main.rectTransform );
      underTitle.sprite = mainUI.mLabContainer1;
      underTitle.type = Image.Type.Simple;
      underTitle.color = new Color( 1.0f, 1.0f, 1.0f, 0.25f );
      HorizontalLayoutGroup titleLayout = underTitle.gameObject.AddComponent<HorizontalLayoutGroup>();
      titleLayout.childAlignment = TextAnchor.MiddleLeft;
      MainUI.SetRectSize( underTitle.rectTransform, 24.0f, 32.0f );

      pTitle = MainUI.CreateTextRect( ZFont.GetByName( mainUI.fonts, "lab_large_green" ) );
      pTitle.rectTransform.SetParent( underTitle.rectTransform );
      pTitle.text = title;
      pTitle.alignment = TextAnchor.MiddleLeft;
      // The font's color is saved so Update can restore it once this part is no longer selected.
      mechPartLabel_defaultColor = pTitle.color;
      Button titleButton = pTitle.gameObject.AddComponent<Button>();
      // Clicking the title makes this part the diagram's selected part, which Update then picks up
      // and highlights.
      titleButton.onClick.AddListener( delegate() { owner.mechPart = part; } );
      pCrits = MainUI.CreateTextRect( ZFont.GetByName( mainUI.fonts, "lab_large_green" ) );
      pCrits.rectTransform.SetParent( underTitle.rectTransform );
      pCrits.text = "0/0";
      pCrits.alignment = TextAnchor.MiddleRight;
    }

    // Methods

    public void Update()
    {
      if( mainUI.mechLab != null )
      {
        MechLab.Page page = mainUI.mechLab.page;
        if( page == MechLab.Page.Groups )
        {
          // The Groups page hides the count.
          pCrits.text = null;
        }
        else
        {
          // Shows used over total, e.g. a default space of 12 with 5 still free reads "7/12".
          pCrits.text = (Critical.DefaultCriticalSpace( part ) - Critical.AvailableCriticalSpaceOnPart( owner.subject, part )) + "/" +
            Critical.DefaultCriticalSpace( part );
        }
      }
      // The selected part gets a yellow title and a half-opaque strip; every other part gets its
      // saved title color and a transparent strip.
      if( owner.mechPart == part )
      {
        pTitle.color = Color.yellow;
        underTitle.color = new Color( 1.0f, 1.0f, 1.0f, 0.5f );
      }
      else
      {
        pTitle.color = mechPartLabel_defaultColor;
        underTitle.color = Color.clear;
      }
    }
  }

  //
  // class: CriticalLabItem
  //
  public partial class CriticalLabItem
  {
    // Fields

    private object parentContainer;

    private MainUI.MLDiagramPart _panel;

    public object component;

    public Image main;

    private Text specialDeleteButtonFrame;

    private Text microWarning;

    private Button bttn;

    public Text label;

    public Text tek;

    public Text qty;

    public Text ton;

    public Text crt;

    public Toggle group1;

    public Toggle group2;

    public Toggle group3;

    public Toggle group4;

    public Toggle group5;

    public CriticalLabItem.ItemTabSizes minMaxHeight;

    public float height;

    private bool fatCritical;

    public CriticalLabItem.Storage storage;

    private Color textColorGreen;

    private Color textColorGray;

    private Color textColorYellow;

    private float sizeLerp;
  }
}
