/*
 * Shows a modal message box. Start wraps the box in a full-screen backdrop tinted 25% black and
 * adds a centered text line inside a padded vertical layout. Both the box and the backdrop become
 * buttons that destroy the backdrop, which takes the box with it as its child. Update grows the
 * box's height toward 128 at 2048 units per second, about a sixteenth of a second.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MessageBox : MonoBehaviour
{
    public Image                    main;
    public Image                    backDropOccluder;
    public string                   messageText;

    private float popUp;

    private void Start()
    {
        this.backDropOccluder = MainUI.CreateImageRect(this.transform.parent);
        this.transform.SetParent(this.backDropOccluder.rectTransform);
        this.backDropOccluder.rectTransform.localPosition = Vector3.zero;
        this.backDropOccluder.color = new Color(0, 0, 0, 0.25f);
        MainUI.SetRectSize(this.backDropOccluder.rectTransform, Screen.width, Screen.height);

        this.transform.localPosition = Vector3.zero;
        this.main = this.gameObject.GetComponent<Image>();
        this.main.sprite = this.ui.sprite_messageBox;

        // Starts at zero height; the first Update resizes it to 512 wide as it grows.
        MainUI.SetRectSize(this.main.rectTransform, 256, 0);

        this.main.type = Image.Type.Sliced;

        var msgTxt = MainUI.CreateTextRect(MainUI.ZFont.GetByName(this.ui.fonts, "main_darkgreen"), this.main.rectTransform);
        msgTxt.text = this.messageText;
        msgTxt.raycastTarget = false;
        msgTxt.alignment = TextAnchor.MiddleCenter;

        var layout = this.main.gameObject.AddComponent<VerticalLayoutGroup>();
        layout.childControlHeight = true;
        layout.childControlWidth = true;

        layout.childForceExpandHeight = true;
        layout.childForceExpandWidth = true;
        layout.padding.left =
        layout.padding.right =
        layout.padding.top =
        layout.padding.bottom = 32;

        var btn = this.main.gameObject.AddComponent<Button>();
        btn.onClick.AddListener(delegate()
        {
            GameObject.Destroy(this.backDropOccluder.gameObject);
        });      
        
        var btnOcc = this.backDropOccluder.gameObject.AddComponent<Button>();
        btnOcc.onClick.AddListener(delegate()
        {
            GameObject.Destroy(this.backDropOccluder.gameObject);
        });

        // Placed last among its siblings so it draws over the rest of the parent's UI and takes
        // clicks ahead of it.
        this.backDropOccluder.transform.SetAsLastSibling();
    }

    private void Update()
    {
        this.popUp = Mathf.MoveTowards(this.popUp, 128, Time.deltaTime * (128 * 16));
    
        MainUI.SetRectSize(this.main.rectTransform, 512, this.popUp);

    }

    public MainUI ui
    {
        get
        {
            return MainUI.mainUI;
        }
    }

    /// <summary>
    /// Only attaches the component to a new image under the main UI. Start builds the box, text and
    /// backdrop when Unity first runs it.
    /// </summary>
    public static MessageBox QuickMessageBox(string msg = "Some message")
    {
        var box = MainUI.CreateImageRect(MainUI.mainUI.transform).gameObject.AddComponent<MessageBox>();
        box.messageText = msg;
        return box;
    }
}
