/*
 * Keeps the clan chat log in memory. Once the session and player profile exist, it requests the
 * full log, appends each new chat message, trims the log to maxMessages by dropping the oldest by
 * timestamp, and broadcasts messenger events so views can redraw. While Locked, incoming messages
 * wait in a queue and are applied when the lock is released. Read status is sent to the server
 * after a delay.
 */
using Lanes;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ServiceMessages;
using Common;
using System;
using InGame.Utils;

public class ClanChatManager : MonoBehaviour
{
    /// <summary>
    /// Set by Awake, so other code reaches the last instance to wake.
    /// </summary>
    public static ClanChatManager Instance;

    [Comment("0 => infinite")]
    public int maxMessages = 60; //0 => infinite
    public ChatLog Messages { get; private set; }

    private Queue<ChatMessage> msgQueue = new Queue<ChatMessage>();
    private bool locked = false;
    /// <summary>
    /// Set when a full log arrives while locked, so PushQueue starts a new log instead of adding
    /// the queued log onto the old one.
    /// </summary>
    private bool replaceOnPush = false;

    [Comment("Put a delay to prevent a flood of chat read messages")]
    public float markAsReadDelay = 1f;

    void Awake ()
    {
        Instance = this;
    }

    void OnEnable()
    {
        StartCoroutine(OnEnableCoroutine());
        Messenger.AddListener(MessengerEventsEnum.CLAN_CHANGED, Reload);  
    }

    public void Reload()
    {
        if (enabled)
        {
            // Clearing Messages means no log from the previous clan remains while the new one is
            // requested.
            Messages = null; 
            ClientSession.instance.Send("ClanGetChatLog");
        }
    }

    void OnDisable()
    {
        ClientSession.instance.OnMessage -= OnMessage;
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_CHANGED, Reload);    
    }

    IEnumerator OnEnableCoroutine()
    {
        // Subscribes and requests the log only once the session and profile data exist.
        while (!ClientSession.instance || !PlayerProfile.Instance || PlayerProfile.Instance.data == null)
            yield return null;

        ClientSession.instance.OnMessage += OnMessage;
        ClientSession.instance.Send("ClanGetChatLog");
    }

    void OnMessage(Message m)
    {
        switch (m.Type)
        {
            case "ClanGetChatLog":
                // While locked, a full log replaces the queue rather than Messages, but listeners
                // are still sent the update and reload events.
                if (Locked)
                {
                    ChatLog log = new ChatLog();
                    log.ParseFromMessage(m);
                    msgQueue.Clear();
                    replaceOnPush = true;
                    foreach (ChatMessage msg in log.msgs)
                        msgQueue.Enqueue(msg);
                }
                else
                {
                    Messages = new ChatLog();
                    Messages.ParseFromMessage(m);
                }

                Messenger.Broadcast(MessengerEventsEnum.CHAT_UPDATE);
                Messenger.Broadcast(MessengerEventsEnum.CHAT_RELOAD);

                break;

            case "ClanChatNew":
            {
                ChatMessage newMsg = new ChatMessage();
                newMsg.ParseFromMessage(m);

                if (Locked)
                    msgQueue.Enqueue(newMsg);
                else
                    AddNewMessage(newMsg);

                break;
            }
        }
    }

    public bool Locked
    {
        get
        {
            return locked;
        }

        set
        {
            // Releasing the lock applies everything queued while it was held.
            if (locked && !value)
                PushQueue();

            locked = value;
        }
    }

    void PushQueue()
    {
        if (Messages == null || replaceOnPush)
            Messages = new ChatLog();
        replaceOnPush = false;

        // Queued messages are added without per-message update events, and a single CHAT_UPDATE
        // follows.
        foreach (ChatMessage msg in msgQueue)
            AddNewMessage(msg, false);

        msgQueue.Clear();
        Messenger.Broadcast(MessengerEventsEnum.CHAT_UPDATE);
    }

    void AddNewMessage(ChatMessage newMsg, bool sendUpdateEvent = true)
    {
        if (Messages == null)
            Messages = new ChatLog();

        if(Messages.msgs == null)
            Messages.msgs = new List<ChatMessage>();

        Messages.msgs.Add(newMsg);

        // Removes the message with the oldest timestamp, not the first in the list; with
        // maxMessages 60, the 61st message drops the oldest one. Zero disables trimming.
        while(maxMessages > 0 && Messages.msgs.Count > maxMessages)
        {
            DateTime minDateTime = DateTime.MaxValue;
            int minIndexDateTime = -1;

            for(int i = 0; i < Messages.msgs.Count; i++)
            {
                var msg = Messages.msgs[i];

                if(msg != null)
                {
                    DateTime msgDateTime = StringDate.DateTime(msg.timestamp);

                    if(msgDateTime < minDateTime)
                    {
                        minDateTime = msgDateTime;
                        minIndexDateTime = i;
                    }
                }
            }

            if(minIndexDateTime >= 0)
            {
                // The delete event is sent before removal, so listeners still receive the message
                // being dropped.
                Messenger<ChatMessage>.Broadcast(MessengerEventsEnum.CLAN_CHAT_DELETE_MESSAGE, Messages.msgs[minIndexDateTime]);
                Messages.msgs.RemoveAt(minIndexDateTime);
            }
        }

        Messenger<ChatMessage>.Broadcast(MessengerEventsEnum.CLAN_CHAT_NEWMESSAGE, newMsg);

        if(sendUpdateEvent)
            Messenger.Broadcast(MessengerEventsEnum.CHAT_UPDATE);
    }

    public void MarkAsRead()
    {
        if(Messages != null && Messages.msgs.Count > 0)
        {
            // Marks everything up to the newest timestamp in the log as read.
            MarkAsRead(Messages.msgs.Max(m => { return StringDate.DateTime(m.timestamp); }));
        }
    }

    public bool MarkAsRead(DateTime timestamp)
    {
        //HELPER function to mark messages from here as READ.        
        if (PlayerProfile.Instance.data.last_chat_check < timestamp)
        {
            // Only a timestamp newer than the last check starts the delayed send and returns true.
            StartCoroutine(MarkAsReadDelayed(timestamp)); 
            return true;
        }
        return false;
    }

    IEnumerator MarkAsReadDelayed(DateTime timestamp)
    {
        // The local check time changes at once, so listeners see the read state before the server
        // is told.
        PlayerProfile.Instance.data.last_chat_check = timestamp;
        Messenger.Broadcast(MessengerEventsEnum.CHAT_UPDATE);

        yield return new WaitForSeconds(markAsReadDelay);
        // A later call within the delay overwrites last_chat_check, so only the latest timestamp
        // is sent; for example, two calls half a second apart with a 1 second delay send one
        // ClanChatRead.
        if (PlayerProfile.Instance.data.last_chat_check == timestamp)
        {
            ClientSession.instance.Send("ClanChatRead", StringDate.String(timestamp));
        }
    }
}
