/*
 * Fills NGUI grids with inbox message slots taken from InboxManager, sending each message to one
 * of five MessageSetup entries by its type and the filter bitmask, and keeps each grid sorted by
 * type then date or by date alone. Enabling rebuilds the grids and starts a coroutine that adds
 * one filtered message per frame. When realTime is set it also follows new and deleted messages,
 * and it always follows clan change, inbox reload and server session messages. Slots record a
 * pending accept or decline through WaitForServerResponse, and the matching ClanInboxMessageAnswer
 * resolves them: it grants rewards or broadcasts events, then destroys the slot. After grid
 * changes, a delayed check turns scrolling on only when some child widget sticks out of the panel.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

using InGame.Utils;
using ServiceMessages;
using System.Runtime.CompilerServices;
using Common;
using GameObject = UnityEngine.GameObject;

public class InboxController : MonoBehaviour
{
    /// <summary>
    /// Defaults to every MessageType flag. A message whose type shares no bit with filter is
    /// skipped by FillMessages and gets no setup from GetSetupForMessage.
    /// </summary>
    [Lanes.BitMask]
    public InboxManager.MessageType filter = (InboxManager.MessageType)Utils.AllFlags<InboxManager.MessageType>();

    /// <summary>
    /// Read only in PrepareGrids, so a change takes effect at the next Load, Clean or PrepareGrids.
    /// </summary>
    public Sorting sorting;

    [Header("Message types setup")]
    public MessageSetup clanInfoMessages;
    public MessageSetup playerInfoMessages;
    public MessageSetup joinRequests;
    public MessageSetup invitations;
    public MessageSetup collectMessages;
    
    public bool cleanupOnDisable;

    public enum Sorting
    {
        ByTypeThenDate = 0, ByDate = 1
    }

    /// <summary>
    /// Several setups may point at the same grid; grid loops use Distinct so a shared grid is
    /// cleared and checked once. When grid is set, Reposition toggles noElements without a null
    /// check.
    /// </summary>
    [Serializable]
    public class MessageSetup
    {
        public UIGrid grid;
        public GameObject noElements;
        public GameObject prefab;
    }

    /// <summary>
    /// Checked only in OnEnable and OnDisable to decide whether AddMessage and DeleteMessage are
    /// subscribed.
    /// </summary>
    public bool realTime = true;

    /// <summary>
    /// When set, each real-time arrival marks every message matching filter as read, not only the
    /// new one.
    /// </summary>
    [HideInInspector]
    public bool markAsReadOnNew = true;

    /// <summary>
    /// Built in Awake in a fixed order; walked to find grids and to reposition every setup after a
    /// deletion.
    /// </summary>
    private MessageSetup[] setups;

    /// <summary>
    /// Maps a slot to the user's accept flag until the server answer for that slot is handled in
    /// OnMessage.
    /// </summary>
    private readonly Dictionary<InboxMsgSlotController, bool> responders = new Dictionary<InboxMsgSlotController, bool>();

    /// <summary>
    /// Clears all existing children, then installs the comparison and lays out the empty grid, so
    /// later children are placed by that comparison.
    /// </summary>
    void InitGrid(UIGrid grid, Comparison<Transform> sorting)
    {
        NGUITools.DestroyChildren(grid.transform);

        grid.sorting = UIGrid.Sorting.Custom;
        grid.onCustomSort = sorting;

        grid.Reposition();
    }

    /// <summary>
    /// Slots without InboxMsgSlotController sort after those with one, and slots are newest first
    /// because y is compared to x. Example: x at 10:00 and y at 11:00 gives 1, so x goes after y.
    /// </summary>
    int ByDate(Transform tx, Transform ty)
    {
        InboxMsgSlotController x = tx.GetComponent<InboxMsgSlotController>();
        InboxMsgSlotController y = ty.GetComponent<InboxMsgSlotController>();

        if (!x && !y)
        {
            return 0;
        }

        if(!x)
        {
            return 1;
        }

        if(!y)
        {
            return -1;
        }

        DateTime dtx = StringDate.DateTimeFromDBTimestamp(x.msg.timestamp);        
        return StringDate.DateTimeFromDBTimestamp(y.msg.timestamp).CompareTo(dtx);
    }

    /// <summary>
    /// Ranks by EMessageType first: REQUEST 1, INVITE 2, COLLECT 3, INFO 4. Ties fall back to
    /// newest first, as in ByDate.
    /// </summary>
    int ByTypeThenDate(Transform tx, Transform ty)
    {        
        InboxMsgSlotController x = tx.GetComponent<InboxMsgSlotController>();
        InboxMsgSlotController y = ty.GetComponent<InboxMsgSlotController>();

        if(!x && !y)
        {
            return 0;
        }

        if(!x)
        {
            return 1;
        }

        if(!y)
        {
            return -1;
        }

        EMessageType itypeX = MessageType(x.msg.msg);
        EMessageType itypeY = MessageType(y.msg.msg);

        var b = itypeX.CompareTo(itypeY);

        if(b != 0)
        {
            return b;
        }

        DateTime dtx = StringDate.DateTimeFromDBTimestamp(x.msg.timestamp);
        return StringDate.DateTimeFromDBTimestamp(y.msg.timestamp).CompareTo(dtx);
    }

    /// <summary>
    /// The numeric values are the sort ranks used by ByTypeThenDate. MessageType never returns
    /// NONE.
    /// </summary>
    enum EMessageType
    {
        NONE = 0, REQUEST = 1, INVITE = 2, COLLECT = 3, INFO = 4
    }
    /// <summary>
    /// Any string not listed, including "DevGems", ranks as INFO. The grid a slot lands in comes
    /// from InboxManager.GetMessageType instead, so grid and sort rank are chosen by different
    /// mappings.
    /// </summary>
    EMessageType MessageType(string msg)
    {
        switch (msg)
        {
            case "Request":
                {
                    return EMessageType.REQUEST;
                }
            case "Invite":
                {
                    return EMessageType.INVITE;
                }
            case "Gems":
            case "Spoils":
                {
                    return EMessageType.COLLECT;
                }
            default:
                {
                    return EMessageType.INFO;
                }
        }
    }

    /// <summary>
    /// setups must be filled before PrepareGrids, which iterates it. Awake runs before the first
    /// OnEnable, so Load also sees it.
    /// </summary>
    void Awake ()
    {
        setups = new MessageSetup[] 
        { 
            clanInfoMessages, 
            playerInfoMessages, 
            joinRequests, 
            invitations,
            collectMessages
        };
        
        PrepareGrids();
    }

    /// <summary>
    /// Load rebuilds the grids and starts filling before the listeners are added. Every
    /// subscription here is undone in OnDisable.
    /// </summary>
    void OnEnable ()
    {
        Load();

        if(realTime)
        {
            Messenger<ClanInboxMessage>.AddListener(MessengerEventsEnum.CLAN_INBOX_NEWMESSAGE, AddMessage);
            Messenger<ClanInboxMessage, bool>.AddListener(MessengerEventsEnum.CLAN_INBOX_DELETE_MESSAGE, DeleteMessage);
        }

        Messenger.AddListener(MessengerEventsEnum.CLAN_CHANGED, Clean);
        Messenger.AddListener(MessengerEventsEnum.INBOX_RELOAD, Load);

        // Needs Lanes.ClientSession.instance to exist whenever the component is enabled or
        // disabled.
        Lanes.ClientSession.instance.OnMessage += OnMessage;
    }    

    void OnDisable()
    {
        if(realTime)
        {    
            Messenger<ClanInboxMessage>.RemoveListener(MessengerEventsEnum.CLAN_INBOX_NEWMESSAGE, AddMessage);
            Messenger<ClanInboxMessage, bool>.RemoveListener(MessengerEventsEnum.CLAN_INBOX_DELETE_MESSAGE, DeleteMessage);        
        }
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_CHANGED, Clean);
        Messenger.RemoveListener(MessengerEventsEnum.INBOX_RELOAD, Load);

        Lanes.ClientSession.instance.OnMessage -= OnMessage;

        if(cleanupOnDisable)
        {
            // Grids are rebuilt here only when cleanupOnDisable is set; otherwise the old children
            // stay until the next OnEnable calls Load, which rebuilds the grids before adding messages.
            PrepareGrids();
        }
    }

    /// <summary>
    /// Destroys every slot whose msg Equals the given message in every distinct grid, and schedules
    /// a draggability check for each grid. Only when reposition is true are all setups laid out
    /// again and their placeholders updated.
    /// </summary>
    void DeleteMessage(ClanInboxMessage msg, bool reposition)
    {
        foreach (var grid in setups.Select(s => s.grid).Where(grid => grid != null).Distinct())
        {
            for (int i = 0; i < grid.transform.childCount; ++i)
            {
                var c = grid.transform.GetChild(i).GetComponent<InboxMsgSlotController>();
                if (c && c.msg.Equals(msg))
                {
                    NGUITools.Destroy(c.gameObject);
                }
            }

            CheckDraggability(grid);
        }

        if (reposition)
        {
            foreach (var setup in setups)
                Reposition(setup);
        }                
    }

    /// <summary>
    /// Runs on CLAN_CHANGED. It only empties the grids and does not refill them.
    /// </summary>
    public void Clean()
    {
        PrepareGrids();
    }

    /// <summary>
    /// Handle of the running FillMessages coroutine, kept so Load can stop it.
    /// </summary>
    Coroutine filling;

    void Load()
    {
        PrepareGrids();
        // A fill still running from the last Load would add its remaining messages to the rebuilt grids.
        if (filling != null) StopCoroutine(filling);
        filling = StartCoroutine(FillMessages());
    }

    /// <summary>
    /// Chooses the comparison from sorting, with ByDate also covering unknown values. It then
    /// clears each distinct non-null grid and makes sure it has a ForceScroll with OnStart removed
    /// from its when mask.
    /// </summary>
    void PrepareGrids()
    {
        Comparison<Transform> sorting;
        switch (this.sorting)
        {
            case Sorting.ByTypeThenDate:
                {
                    sorting = ByTypeThenDate;
                    break;
                }
            case Sorting.ByDate:
            default:
                {
                    sorting = ByDate;
                    break;
                }
        }

        foreach (var grid in setups.Select(s => s.grid).Where(grid => grid != null).Distinct())
        {
            InitGrid(grid, sorting);
            NGUITools.AddMissingComponent<ForceScroll>(grid.gameObject).when &= ~UnityEnableEvent.OnStart;
        }
    }
    
    /// <summary>
    /// Yields one frame after each slot, so 30 matching messages take 30 frames to appear.
    /// </summary>
    IEnumerator FillMessages()
    {
        foreach (var msg in InboxManager.Instance.Where(msg => (InboxManager.GetMessageType(msg.msg) & filter) != 0))
        {
            CreateMessage(msg);
            yield return null;
        }
    }

    /// <summary>
    /// Returns the setup even when its grid is null, in which case no slot is created. It returns
    /// null when filter excludes the message type.
    /// </summary>
    MessageSetup CreateMessage(ClanInboxMessage msg)
    {
        var setup = GetSetupForMessage(msg);

        if (setup != null && setup.grid != null)
        {
            // AddChild instantiates the prefab under the grid. AddMissingComponent adds the slot
            // controller even if the prefab lacks one.
            var clanMsgSlotController = NGUITools.AddMissingComponent<InboxMsgSlotController>(NGUITools.AddChild(setup.grid.gameObject, setup.prefab));

            clanMsgSlotController.Setup(msg);
            // The name joins the message string and the timestamp formatted with "R", e.g. "Gems@"
            // followed by that value.
            clanMsgSlotController.name = msg.msg + '@' + msg.timestamp.ToString("R");
            clanMsgSlotController.inbox = this;
        }
        return setup;
    }

    /// <summary>
    /// The switch matches exact values, so a combined or unlisted type falls to clanInfoMessages.
    /// Collect and DevMessages share collectMessages.
    /// </summary>
    MessageSetup GetSetupForMessage(ClanInboxMessage msg)
    {
        MessageSetup setup = null;
        var type = InboxManager.GetMessageType(msg.msg);
        if ((type & filter) != 0)
        {
            switch (type)
            {
                case InboxManager.MessageType.JoinRequest:
                    setup = joinRequests;
                    break;
                case InboxManager.MessageType.Invitation:
                    setup = invitations;
                    break;
                case InboxManager.MessageType.Collect:
                case InboxManager.MessageType.DevMessages:
                    setup = collectMessages;
                    break;
                case InboxManager.MessageType.PlayerInfo:
                    setup = playerInfoMessages;
                    break;
                case InboxManager.MessageType.ClanInfo:
                default:
                    setup = clanInfoMessages;
                    break;
            }
        }
        return setup;
    }

    /// <summary>
    /// Works out the setup again from the message type instead of storing it on the slot.
    /// </summary>
    internal void RemoveMessage(InboxMsgSlotController clanMsgSlotController)
    {
        var msg = clanMsgSlotController.msg;
        NGUITools.Destroy(clanMsgSlotController.gameObject);

        MessageSetup setup = GetSetupForMessage(msg);
        Reposition(setup);

        // The slot is detached from the grid by NGUITools.Destroy, so childCount in the Reposition
        // call just above no longer includes it. The delayed draggability check runs after it is gone.
        CheckDraggability(setup.grid);
    }

    /// <summary>
    /// Reposition, mark as read and the draggability check run only while InboxManager.Instance is
    /// present. The slot itself is created either way.
    /// </summary>
    void AddMessage(ClanInboxMessage msg)
    {
        var setup = CreateMessage(msg);

        if(setup != null)
        {
            if(InboxManager.Instance)
            {
                Reposition(setup);

                if (markAsReadOnNew)
                {
                    InboxManager.Instance.MarkAsRead(filter);
                }

                CheckDraggability(setup.grid);
            }
        }
    }

    /// <summary>
    /// Waits delay seconds, 1 by default, before measuring, so the check sees positions after the
    /// reposition rather than at the moment of the call.
    /// </summary>
    void CheckDraggability(UIGrid grid, float delay = 1f)
    {
        StartCoroutine(CheckDraggabilityDelayed(grid, delay));
    }

    /// <summary>
    /// Needs a ForceScroll on the grid, which PrepareGrids adds. Scrolling turns on only if some
    /// child with a UIWidget has corners outside the panel's world corners. Children without a
    /// widget are ignored, and an empty grid turns scrolling off.
    /// </summary>
    IEnumerator CheckDraggabilityDelayed(UIGrid grid, float delay)
    {
        yield return new WaitForSeconds(delay);
        var scroll = grid.GetComponent<ForceScroll>().scroll;

        if (scroll)
        {
            var corners = scroll.panel.worldCorners;
            scroll.enabled = grid.transform.Children().Any(msg =>
            {
                var w = msg.GetComponent<UIWidget>();
                return w && !corners.CornersContained(w.worldCorners);
                });
        }
     }

    void Reposition(MessageSetup setup, bool spring = true)
    {
        if (setup != null)
        {
            if (setup.grid)
            {
                // The placeholder shows when the grid has no children.
                setup.noElements.SetActive(setup.grid.transform.childCount == 0);
                Reposition(setup.grid, spring);
            }
        }
    }

    /// <summary>
    /// Adds OnEnable to ForceScroll's when mask after laying out, while PrepareGrids removes
    /// OnStart. The grid must already have a ForceScroll.
    /// </summary>
    void Reposition(UIGrid grid, bool spring = false)
    {
        grid.Reposition();

        var fs = grid.GetComponent<ForceScroll>();
        fs.when |= UnityEnableEvent.OnEnable;
    }

    /// <summary>
    /// A second call for the same slot overwrites the earlier choice.
    /// </summary>
    internal void WaitForServerResponse(InboxMsgSlotController msgSlot, bool accept)
    {
        responders[msgSlot] = accept;
    }

    /// <summary>
    /// Handles only ClanInboxMessageAnswer. A pending slot matches when both its message string and
    /// its Key equal the answer's.
    /// </summary>
    void OnMessage(Message m)
    {
        switch (m.Type)
        {
            case "ClanInboxMessageAnswer":
                {
                    ClanInboxMessageAnswerResult answer = new ClanInboxMessageAnswerResult();
                    answer.ParseFromMessage(m);

                    // Slots are collected here and removed from responders after the loop, because
                    // changing a Dictionary while enumerating it throws InvalidOperationException.
                    var removeMe = new List<InboxMsgSlotController>();

                    foreach (var r in responders.Where(rp => rp.Key.msg.msg == answer.msg))
                    {
                        var origMsg = r.Key.msg;
                        // Several slots can share a message string, so the key picks the slot this
                        // answer belongs to.
                        if (origMsg.Key != answer.key) continue;
                        var msgSlot = r.Key;
                        var accept = r.Value;
                        var result = answer.result;
                        switch (result)
                        {
                            case Model.Clans.MessageResult.Success:
                                {
                                    switch (msgSlot.msg.msg)
                                    {
                                        case "DevGems":
                                            {
                                                // Credits paramInt gems to the local profile and
                                                // then broadcasts GEMS_UPDATED. The "Gems" case does
                                                // the same with a clan-based transaction type.
                                                PlayerProfile.Instance.data.gems += msgSlot.msg.paramInt;
                                                TrackingClient.trackGetCurrency("gems", msgSlot.msg.paramInt, "dorrinia_gems", string.Empty);
                                                TrackingClient.trackEvent("clanReward",
                                                    Tracking.Params("reward", Tracking.RewardFromGems("clan_gems", msgSlot.msg.paramInt),
                                                        "transactionType", "dorrinia_gems",
                                                        "clanID", (msgSlot.msg.sender == null || msgSlot.msg.sender.clan == null ? "no-clan-found" : msgSlot.msg.sender.clan.id)
                                                        ), true);
                                                Messenger.Broadcast(MessengerEventsEnum.GEMS_UPDATED);
                                            }
                                            break;
                                        case "Gems":
                                            {
                                                PlayerProfile.Instance.data.gems += msgSlot.msg.paramInt;
                                                TrackingClient.trackGetCurrency("gems", msgSlot.msg.paramInt, "clan_gems", (msgSlot.msg.sender == null || msgSlot.msg.sender.clan == null ? "no-clan-found" : msgSlot.msg.sender.clan.id));
                                                TrackingClient.trackEvent("clanReward",
                                                    Tracking.Params("reward", Tracking.RewardFromGems("clan_gems", msgSlot.msg.paramInt),
                                                        "transactionType", "clan_gems",
                                                        "clanID", (msgSlot.msg.sender == null || msgSlot.msg.sender.clan == null ? "no-clan-found" : msgSlot.msg.sender.clan.id)
                                                        ), true);

                                                Messenger.Broadcast(MessengerEventsEnum.GEMS_UPDATED);
                                            }
                                            break;
                                        case "Request":
                                            {
                                                // A successful answer to a declined request
                                                // broadcasts nothing. The "Invite" case follows the
                                                // same rule.
                                                if (accept)
                                                {
                                                    Messenger.Broadcast(MessengerEventsEnum.CLAN_REQUEST_ACCEPTED);
                                                }
                                            }
                                            break;
                                        case "Invite":
                                            {
                                                if (accept)
                                                {
                                                    Messenger.Broadcast(MessengerEventsEnum.CLAN_INVITATION_ACCEPTED);
                                                }
                                            }
                                            break;
                                        default: break;
                                    }
                                }

                                break;

                            default:
                                // Every non-success result shows a localized error for 3 seconds
                                // and is logged with the sender when there is one.
                                DynamicPanelsController.Instance.showError(ErrorTID(result), 3f, true);
                                Debug.LogErrorFormat("Didn't succeed on replying {0} to {1}{2} : {3}", accept, msgSlot.msg.DBKey, origMsg.sender != null ? string.Format(" with user = {0}({1})", origMsg.sender.id, origMsg.sender.username) : string.Empty, result.ToString());
                                break;
                        }

                        // Unity's null check skips a slot already destroyed. A live slot is
                        // removed whatever the result.
                        if (msgSlot)
                        {
                            RemoveMessage(msgSlot);
                            removeMe.Add(msgSlot);
                        }
                    } //< foreach

                    foreach (var respDone in removeMe)
                    {
                        responders.Remove(respDone);
                    }
                    break;
                }
        } //< switch (m.Type)
    }

    /// <summary>
    /// Success maps to the OK text. BadCredentials and any unlisted result share the generic error.
    /// </summary>
    private string ErrorTID(Model.Clans.MessageResult result)
    {
        switch(result)
        {
            case Model.Clans.MessageResult.Success:
                {
                    return "TID_BUTTON_OK";
                }
            case Model.Clans.MessageResult.ClanFull:
                {
                    return "TID_CLAN_ERROR_CLAN_FULL";
                }
            default:
            case Model.Clans.MessageResult.BadCredentials:
                {
                    return "TID_CLAN_ERROR_GENERIC";
                }
            case Model.Clans.MessageResult.ClanNotFound:
                {
                    return "TID_CLAN_ERROR_CLAN_UNKNOWN";
                }
        }
    }

    /// <summary>
    /// Delegates to ClanInboxMessage's own Equals and GetHashCode, so a null first argument throws.
    /// </summary>
    internal class CompareClanInboxMessage : IEqualityComparer<ClanInboxMessage>
    {
        public bool Equals(ClanInboxMessage a, ClanInboxMessage b)
        {
            return a.Equals(b);
        }

        public int GetHashCode(ClanInboxMessage obj)
        {
            return obj.GetHashCode();
        }
    }

    internal static CompareClanInboxMessage comparer = new CompareClanInboxMessage();
}
