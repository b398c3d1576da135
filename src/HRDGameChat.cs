/*
 * Text chat box. When editing ends, non-empty input is sent through the net manager's SendChat
 * broadcast. Incoming SendChat events append "sender: message" lines to the attached Text, which
 * shifts upward once it outgrows its parent. Player control is switched off while the input field
 * has focus.
 */
using UnityEngine;
using UnityEngine.UI;

public class HRDGameChat : MonoBehaviour {

	public Button ShowChatMobileOnly;
	public InputField ChatBar;               // Normal key/mouse-driven inputfield
    public bool AutoAddToChat;
	public bool AutoFocusOnReturn = true;

	Text ChatDisplay;

	bool typing;

	// Use this for initialization
	void Start ()
	{
	    ChatDisplay = GetComponent<Text>();

        Core.SubscribeEvent("SendChat", OnReceiveChat);

		// onEndEdit fires whenever editing ends, so text is sent on losing focus as well as on
		// submit.
		ChatBar.onEndEdit.AddListener(delegate { ChatInput(ChatBar); });
	}


	void ChatInput(InputField input)
	{
		string text = input.text;
		if (!string.IsNullOrEmpty(text))
		{
			SendChat(text);
			ChatBar.text = string.Empty;
		}
		else
		{
			if (input.text.Length == 0)
				Debug.Log("Main Input Empty");
		}

	}


    void OnReceiveChat(object sender, params object[] args)
    {
        AddToChat(args[0] as string, args[1] as string);
    }


    void AddToChat(string sender, string message)
    {
        ChatDisplay.text += string.Format("\n{0}: {1}", sender, message);

        // Adds a 10 unit margin. Once the text exceeds the parent's height, its anchored y becomes
        // half that height plus 20; for example, a 300 high text gives 310 / 2 + 20 = 175.
        float height = ChatDisplay.rectTransform.rect.height + 10;
        if (height > ((RectTransform) transform.parent.transform).rect.height)
        {
            Vector2 anchor = ChatDisplay.rectTransform.anchoredPosition;
            anchor.y = height / 2 + 20;
            ChatDisplay.rectTransform.anchoredPosition = anchor;
        }
    }

    
	void OnDestroy()
	{
		Core.UnsubscribeEvent("SendChat", OnReceiveChat);
	}

	// Update is called once per frame
	void Update () {
	    // Broadcasts only when focus changes, disabling control while typing and restoring it
	    // afterwards.
	    if (typing != ChatBar.isFocused)
		    {
			    Core.BroadcastEvent("EnablePlayerControl", this, !ChatBar.isFocused);
			    typing = ChatBar.isFocused;
		    }
	}

    public void ClearChat()
    {
        ChatDisplay.text = string.Empty;
    }

    public void SendChat(string message)
    {
        if (!string.IsNullOrEmpty(message) )
        {
            string nickname = HRDGameUtils.Settings.Nickname;


	        if (AutoAddToChat)
	        {
				AddToChat(nickname, message);
	        }

	        // Semicolons are stripped only after the local echo, so the echoed line still shows
	        // them.
	        message = message.Replace(";", string.Empty);
            Singleton<HRDNetManager>.Instance.BroadcastEvent("SendChat", nickname, message);
        }
    }
}
