using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;


/// <summary>
/// A little 'communications' display on the lower left corner of the HUD.
/// </summary>
public class HDock : MonoBehaviour
{
	/// <summary>
	/// Hidden slides the dock below the screen. Up raises it to the bottom edge and holds it there
	/// while upTimer runs down.
	/// </summary>
	private enum Stage
	{
		Hidden,
		Up
	};
	private Stage _stage;
	
	private Stage stage
	{
		get
		{
			return _stage;
		}
		set
		{
			// Only a real change resets upTimer. Setting Up while already Up keeps the current
			// countdown, so LineEntry sets upTimer again itself.
			if (value != _stage)
			{
				switch(value)
				{
					case Stage.Up:
						upTimer = 4f;
						break;
					case Stage.Hidden:
						upTimer = 0f;
						break;
				}
				
				_stage = value;
			}
		}
	}
	
	public float height;
	public Image main;
	public Image chatInput;
	public InputField chatInputField;
	private MainUI.ZFont font_green;
	
	private List<Text> _lineEntries;
	
	public List<Text> lineEntries
	{
		get
		{
			if (_lineEntries == null)
			{
				_lineEntries = new List<Text>();
			}
			return _lineEntries;
		}
	}
	
	/// <summary>
	/// Returns null when MainUI or its HUD doesn't exist yet. Callers going through AddEntry reach
	/// the dock via ui.HUDdock.
	/// </summary>
	public static HDock Create()
	{
		if (ui)
		{
			if (ui.HUD)
			{
				Image image = MainUI.CreateImageRect(ui.HUD.rectTransform);
				
				image.color = new Color(0.0f, 0.25f, 0.0f, 0.5f);
				
				//any more than 1/3 of the width is too intrusive;
				//it gets in the way of my aimer.
				float height = 124f;
				// For example, a 1920 px wide screen gives 1920 / 3 * 1.25 = 800 px wide and 124
				// px tall.
				MainUI.SetRectSize(image.rectTransform, Screen.width / 3f * 1.25f, height);
				//pivot on the bottom edge (up)
				image.rectTransform.pivot = new Vector2(0.5f, 0f);
				//start off the bottom of the screen (down)
				image.rectTransform.localPosition = new Vector3(0f, -Screen.height / 2f - height, 0f);
				
				// Keeps the panel from catching pointer raycasts, so clicks pass through it.
				image.raycastTarget = false;
				
				// The panel is cloned before HDock is added to it. The chat bar copies its color,
				// size, pivot and disabled raycast, but gets no HDock of its own.
				Image chatInput = GameObject.Instantiate(image.gameObject, image.rectTransform).GetComponent<Image>();
				
				HDock hdock = image.gameObject.AddComponent<HDock>();
				hdock.height = height;
				hdock.main = image;
				hdock.chatInput = chatInput;
				
				return hdock;
			}
		}
		return null;
	}
	
	void Start()
	{
		font_green = MainUI.ZFont.GetByName(ui.fonts, "wepstring_green");
		
		VerticalLayoutGroup layout = main.gameObject.AddComponent<VerticalLayoutGroup>();
		layout.spacing = 2;
		layout.childControlHeight = false;
		layout.childForceExpandHeight = false;
		layout.childControlWidth = true;
		
		layout.padding.left = 4;
		layout.padding.right = layout.padding.left;
		layout.padding.top = layout.padding.left;
		
		// Starts from the off-screen y set in Create, so the first Hidden frame is already at its
		// goal and destroys nothing.
		verticalPosition = main.transform.localPosition.y;
		
		LayoutElement chatInputElement = chatInput.gameObject.AddComponent<LayoutElement>();
		// Keeps the chat bar out of the vertical stack of lines. It is placed by hand below.
		chatInputElement.ignoreLayout = true;
		
		MainUI.SetRectSize(chatInput.rectTransform, chatInput.rectTransform.rect.width, 24f);
		
		HorizontalLayoutGroup chatInputLayout = chatInput.gameObject.AddComponent<HorizontalLayoutGroup>();
		chatInputLayout.childForceExpandHeight = true;
		chatInputLayout.childForceExpandWidth = false;
		chatInputLayout.childControlHeight = true;
		chatInputLayout.childControlWidth = true;
		chatInputLayout.childAlignment = TextAnchor.MiddleLeft;
		chatInputLayout.padding.left = 4;
		chatInputLayout.padding.right = chatInputLayout.padding.left;
		
		Text chatTitle = MainUI.CreateTextRect(font_green, chatInput.rectTransform);
		chatTitle.text = "Send to all:";
		MainUI.SetRectSize(chatTitle.rectTransform, 64f, 24f);
		chatTitle.alignment = TextAnchor.MiddleLeft;
		
		LayoutElement chatTitleLayout = chatTitle.gameObject.AddComponent<LayoutElement>();
		chatTitleLayout.flexibleWidth = 0f;
		
		chatInputField = MainUI.CreateInputField(font_green, chatInput.rectTransform);
		MainUI.SetRectSize(chatInputField.transform as RectTransform, 128f, 24f);
		chatInputField.onEndEdit.AddListener(
			delegate(string arg0)
			{
				if (Main.reader.network && chatInputField.text != string.Empty)
				{
					AddEntry(Main.reader.quickSettings.playerName + " to all > " + chatInputField.text);
					NetBenchPacket packet = new NetBenchPacket();
					packet.to = -2;
					packet.from = Main.reader.network.myClientID;
					packet.msgType = NetBenchPacket.MessageType.Data;
					NBPCustomData data = new NBPCustomData();
					// ASCII encoding turns characters outside ASCII into '?' before sending.
					data.data = System.Text.ASCIIEncoding.ASCII.GetBytes(chatInputField.text);
					data.dType = NetWrapper.DataType.ChatAll;
					packet.data1 = data.sequenced;
					Main.reader.network.SendReliableFile(packet, 1);
					
					// Cleared after sending so a later end-edit can't resend the same text.
					chatInputField.text = string.Empty;
				}
			}
		);
		// At one ASCII byte per character, the chat payload is at most 256 bytes.
		chatInputField.characterLimit = 256;
		
		LayoutElement chatInputLayoutElement = chatInputField.gameObject.AddComponent<LayoutElement>();
		chatInputLayoutElement.flexibleWidth = 1f;
		
		// The bar's bottom sits height + 8 above the dock's bottom edge (132 px with the 124 px
		// default), so it moves with the dock.
		chatInput.rectTransform.localPosition = new Vector3(0f, height + 8, 0f);
		
	}
	
	/// <summary>
	/// alter layout of console children
	/// </summary>
	void Update()
	{
		// Pins the dock up until the key is pressed again. Up won't time out while keepUp is set.
		if (Input.GetButtonDown("CMD_MESSAGE_TOGGLE"))
		{
			keepUp = !keepUp;
		}
		
		if (Main.reader.networked)
		{
			// The bar exists only in networked games. The frame that activates it skips the chat
			// key check.
			if (!chatInput.gameObject.activeInHierarchy)
			{
				chatInput.gameObject.SetActive(true);
			}
			else
			{
				// Only checked while unfocused, so pressing the key while typing doesn't wipe the
				// text.
				if (!chatInputField.isFocused)
				{
					if (Input.GetButtonDown("CMD_CHAT_ALL"))
					{
						chatInputField.text = string.Empty;
						EventSystem.current.SetSelectedGameObject(chatInputField.gameObject);
						chatInputField.ActivateInputField();
					}
				}
			}
		}
		else
		{
			
			if (chatInput.gameObject.activeInHierarchy)
			{
				chatInput.gameObject.SetActive(false);
			}
		}
		
		switch(stage)
		{
			case Stage.Hidden:
				//if it's time to keep the dock up, change to that stage.
				//otherwise, continue retracting the dock.
				if (!keepUp)
				{
					// localPosition is measured from the screen center. For example, a 1080 px
					// screen and height 124 give -540 - 124 = -664, one dock height below the
					// bottom edge.
					float goal = -(Screen.height / 2f) - height;
					bool wasAtGoal = goal == verticalPosition;
					// Retracts at height * 0.5 per second (62 px/s). That is four times slower
					// than rising at height * 2 (248 px/s).
					verticalPosition = Mathf.MoveTowards(verticalPosition, goal, Time.deltaTime * height * 0.5f);
					//get rid of dead echos
					//if dock goal == dock position
					if (! wasAtGoal && goal == verticalPosition)
					{
						foreach(Text t in lineEntries)
							Destroy(t.gameObject);
						lineEntries.Clear();
					}
				}
				else
				{
					stage = Stage.Up;
				}
				break;
			case Stage.Up:
				verticalPosition = Mathf.MoveTowards(verticalPosition, -(Screen.height / 2f), Time.deltaTime * height * 2f);
				upTimer = Mathf.MoveTowards(upTimer, 0f, Time.deltaTime);
				if (upTimer <= 0f && ! keepUp)
				{
					stage = Stage.Hidden;
				}
				break;
		}
		
		main.transform.localPosition = new Vector3(main.transform.localPosition.x, verticalPosition);
	}
	
	/// <summary>
	/// Append an entry to the console.
	/// </summary>
	/// <param name="text">Text to display, the only parameter that makes sense with this class.</param>
	/// <returns>The object that represents the console line.</returns>
	public Text LineEntry(string text)
	{
		if (ui)
		{
			Text lineEntry = MainUI.CreateTextRect(ui.HUDdock.font_green, main.rectTransform);
			lineEntry.text = text;
			
			// Trims before adding, so the dock holds at most nine lines. The oldest line is at
			// index 0.
			if (lineEntries.Count > 8)
			{
				Destroy(lineEntries[0].gameObject);
				lineEntries.RemoveAt(0);
			}
			lineEntries.Add(lineEntry);
			
			//show the text that's coming
			stage = Stage.Up;
			// Needed because the stage setter ignores Up when already Up. Each new line restarts
			// the 4 second hold.
			upTimer = 4f;
			
			// Newest line goes first in sibling order, so it appears at the top of the vertical
			// layout.
			lineEntry.rectTransform.SetAsFirstSibling();
			
			return lineEntry;
		}
		return null;
	}
	
	/// <summary>
	/// Used in conjunction with AddEntry to make a delayed text display, used when adding
	/// a line of text to the top of the stack.
	/// </summary>
	public IEnumerator LineEntryLater(string text, float delay)
	{
		yield return new WaitForSeconds(delay);
		LineEntry(text);
		yield return null;
	}
	
	/// <summary>
	/// Wrapper class for the HDock line entry function.
	/// </summary>
	/// <param name="text"></param>
	/// <returns>The Text object, which may be null.</returns>
	public static Text AddEntry(string text, float delay = 0f)
	{
		if (ui)
		{
			if (delay <= 0f)
			{
				// Only the immediate path can return the Text. A delayed line doesn't exist yet,
				// so null comes back.
				return ui.HUDdock.LineEntry(text);
			}
			else
			{
				// The coroutine runs on the HUD's dock and stops if that object is disabled or
				// destroyed before the delay ends.
				ui.HUDdock.StartCoroutine(ui.HUDdock.LineEntryLater(text, delay));
				return null;
			}
		}
		return null;
	}
	
	//delay disappearance if there are events within this time frame
	private bool keepUp = false;
	
	private float verticalPosition;
	
	//how long to hold the dock up for
	private float upTimer;
	
	public static Main reader
	{
		get
		{
			return Main.reader;
		}
	}
	
	public static MainUI ui
	{
		get
		{
			return MainUI.mainUI;
		}
	}
}
