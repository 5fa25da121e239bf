/*
 * Holds one saved player message: a template id with insert strings, plus optional reply buttons,
 * a trade, enclosed objects and a linked staff promotion. Enclosed items first exist as spec
 * strings in enclosedCreateOne. The first time GetEnclosed is allowed to release them, they become
 * real objects, and only their uids are kept. GetIcon, IsTidyable and GetMessageType classify the
 * message from its id and state for the message window and for LogManager's cleanup. Init, called
 * by LogManager, gives the message its uid and registers its promotion.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MessageData
{
    

    public string id;

    public bool isNew;

    public List<string> inserts;

    public int uid;

    public List<MessageButton> buttons;

    /// <summary>
    /// 0 means no reply chosen; otherwise it is a 1-based index, read as buttons[yourReply - 1].
    /// </summary>
    public int yourReply;

    public bool forcePause;

    /// <summary>
    /// Spec strings for objects not created yet; set to null once GetEnclosed creates them.
    /// </summary>
    public List<string> enclosedCreateOne;

    /// <summary>
    /// Uids of created attachments not yet taken; pruned once the object is gone or placed in the
    /// world.
    /// </summary>
    public List<int> enclosed;

    public TradeData trade;

    public MerchantData merchant;

    public bool dontListObjectives;

    public bool animateGrowth;

    /// <summary>
    /// Staff uid for promotion messages, 0 for every other message.
    /// </summary>
    public int levelUp;

    public bool isQuestItems;

    [JsonIgnore]
    public bool consumedLevelUp;

    

    /// <summary>
    /// Returns null while a trade is incomplete or a reply is still pending, so attachments are
    /// held back until then. It loops over a copy so enclosed can be pruned during the loop.
    /// Objects in the hand are left out but kept, so they reappear if the hand is returned. For
    /// example, with enclosed {7, 8}, where 7 is placed and 8 is in hand, the method returns an
    /// empty list and leaves {8}.
    /// </summary>
    internal List<ObjectData> GetEnclosed(Model m)
    {
        if ((trade !=null && !trade.complete) || (buttons !=null && yourReply == 0))
        {
            return null;
        }

        List<ObjectData> ret = null;

        if (enclosedCreateOne != null)
        {
            foreach (string cs in enclosedCreateOne)
            {
                // Each created object is marked as coming from a message and carries the quest
                // flag, which AttemptPickUp and the hand's return logic check.
                ObjectData o = m.CreateObjectDataOnly(cs);

                o.isFromMessage = true;
                o.questItem = isQuestItems;

                if (enclosed == null)
                {
                    enclosed = new List<int>();
                }
                enclosed.Add(o.uid);
            }
            enclosedCreateOne = null;
        }

        if (enclosed != null)
        {

            ret = new List<ObjectData>();

            foreach (int i in new List<int>(enclosed))
            {
                ObjectData o = m.GetObjectByUID(i);

                if (o == null || o.inGameWorld)
                {
                    enclosed.Remove(i);
                }
                else if (m.playerData.handData.IsInHand(o))
                {
                    //don't have it yet
                }
                else
                {

                    ret.Add(o);
                }
            }
        }
        return ret;
    }

    //arguable wrong to do this in render thread
    private void UpdateEnclosed()
    {
        if (enclosed != null)
        {
            foreach (int i in new List<int>(enclosed))
            {
                ObjectData o = ModelThread.model.GetObjectByUID(i);

                if (o == null || o.inGameWorld)
                {
                    enclosed.Remove(i);
                }
            }
        }
    }




    internal bool IsHighlighted()
    {
        return isNew;
    }

    /// <summary>
    /// A saved uid is kept, and a new one is drawn only when it is 0. Each button requirement is
    /// loaded with a null argument.
    /// </summary>
    internal void Init(Model m,HashSet<int> levelUpMessages)
    {
        if (uid == 0)
        {
            uid = m.GetNextUID();
        }

        

        if(levelUp != 0)
        {
            levelUpMessages.Add(levelUp);
        }

        if (buttons != null)
        {
            foreach (MessageButton mb in buttons)
            {
                if (mb.req != null)
                {
                    mb.req.Load(null);
                }
            }
        }
    }

    /// <summary>
    /// Checked in priority order: a promotion, then a trade still open or with untaken items, then
    /// a merchant message awaiting a reply or holding items, then a side objective. A side
    /// objective counts if it is offered and unanswered, or chosen and its section is still in
    /// currentSections. Plain messages return null. The merchant check uses a substring match on
    /// id.
    /// </summary>
    internal string GetIcon()
    {
        UpdateEnclosed();
        if(levelUp != 0)
        {
            return "promotion";
        }

        if (trade != null)
        {
            if (!trade.complete || (enclosed != null && enclosed.Count > 0))
            {
                return "trade";
            }
        }

        if (id.Contains("merchant"))
        {
            if (yourReply == 0 || (enclosed != null && enclosed.Count > 0) || (enclosedCreateOne != null && enclosedCreateOne.Count > 0))
            {
                return "money";
            }
        }


        if (buttons != null)
        {
            if (yourReply == 0)
            {
                foreach (MessageButton mb in buttons)
                {
                    if (mb.doOnClick != null)
                    {
                        foreach (ScenarioAction sa in mb.doOnClick)
                        {
                            if (sa.sideObjectiveStart != null)
                            {
                                return "side_objective";
                            }
                        }
                    }
                }
            }else
            {
                //picked something
                ScenarioAction[] actions = buttons[yourReply - 1].doOnClick;
                if(actions != null)
                {
                    foreach(ScenarioAction sa in actions)
                    {
                        if (sa.sideObjectiveStart != null)
                        {
                            if (ModelThread.model.playerData.scenario.currentSections.Contains(sa.sideObjectiveStart))
                            {
                                //in progress
                                return "side_objective";
                            }
                        }
                    }
                }
            }
        }

        return null;
    }


    /// <summary>
    /// The listed event ids always qualify. Trades and "merchant" messages qualify only once
    /// complete or answered, with no attachments left, and side objectives qualify once finished.
    /// Unless ignoreNew is set, isNew blocks tidying. For example, an unread spawnEvent gives true
    /// with ignoreNew and false without it.
    /// </summary>
    internal bool IsTidyable(bool ignoreNew)
    {
        return (id == "deathEvent" || 
            id == "destructionEvent" || 
            id == "growthEvent" || 
            id == "spawnEvent" || 
            id == "eggHatchEvent" || 
            id == "fryGrowthEvent" || 
            id == "animalCannotGrowEvent" || 
            id == "babyCannotGrowEvent" || 
            id == "pregnancyEvent" || 
            id == "pregnancyLossEvent" || 
            (trade != null && trade.complete && 
            (enclosed == null || enclosed.Count == 0) && 
            (enclosedCreateOne == null || enclosedCreateOne.Count == 0)) || 
            (id == "merchant" && yourReply > 0 && 
            (enclosed == null || enclosed.Count == 0) && 
            (enclosedCreateOne == null || enclosedCreateOne.Count == 0)) || IsCompleteSideObjective()) 
            &&
            (ignoreNew || !isNew);
    }

    /// <summary>
    /// An unanswered offer gives false. For a chosen reply, the first action that starts a side
    /// objective decides: the result is true once that section is no longer in currentSections. No
    /// buttons gives false.
    /// </summary>
    private bool IsCompleteSideObjective()
    {
        if(buttons != null)
        {

            if (yourReply == 0)
            {
                foreach (MessageButton mb in buttons)
                {
                    if (mb.doOnClick != null)
                    {
                        foreach (ScenarioAction sa in mb.doOnClick)
                        {
                            if (sa.sideObjectiveStart != null)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            else
            {
                //picked something
                ScenarioAction[] actions = buttons[yourReply - 1].doOnClick;
                if (actions != null)
                {
                    foreach (ScenarioAction sa in actions)
                    {
                        if (sa.sideObjectiveStart != null)
                        {
                            if (ModelThread.model.playerData.scenario.currentSections.Contains(sa.sideObjectiveStart))
                            {
                                //in progress
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                }

            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Groups event ids into four message types that DeleteMessagesOfType matches against; any
    /// other id returns null.
    /// </summary>
    internal string GetMessageType()
    {
        if(id == "deathEvent")
        {
            return "messageTypeDeath";
        }
        if(id == "growthEvent" || id == "animalCannotGrowEvent")
        {
            return "messageTypeGrowth";
        }
        if(id == "spawnEvent" || id == "fryGrowthEvent" || id == "eggHatchEvent" || id == "babyCannotGrowEvent" || id == "pregnancyEvent" || id == "pregnancyLossEvent")
        {
            return "messageTypeSpawn";
        }
        if(id == "destructionEvent")
        {
            return "messageTypeDestruction";
        }
        return null;
    }
}

/// <summary>
/// req is loaded by MessageData.Init; doOnClick actions are checked for sideObjectiveStart by
/// GetIcon and IsCompleteSideObjective.
/// </summary>
public class MessageButton
{
    public Objective req;
    public ScenarioAction[] doOnClick;
}

/// <summary>
/// complete decides whether GetEnclosed releases items and whether GetIcon shows a trade or
/// merchant icon.
/// </summary>
public class TradeData
{
    public List<TradeWant> want;
    public ScenarioAction[] doOnComplete;
    public bool complete;
}

public class TradeWant
{
    public string id;
    public bool fullyGrown;
    public bool notFullyGrown;
    public bool filled;
    public int template; 
}
