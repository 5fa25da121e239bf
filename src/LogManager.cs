/*
 * Keeps the player's message list and turns game events into MessageData entries, each with a
 * template id and an ordered list of insert strings. The events are deaths, spawns, hatching,
 * growth, pregnancy, destruction and staff promotions. Most Log methods first check their
 * GlobalSave setting, where -1 suppresses that kind of message. LogMessage then initialises the
 * entry, appends it, queues a message window reload and refreshes the unread badge.
 * levelUpMessages remembers which staff already have a promotion message, so StaffLevel logs once
 * per staff member until that message is deleted. Init must run after loading so saved messages
 * get uids and rebuild that set.
 */
using System;
using System.Collections.Generic;

public class LogManager
{
    

    /// <summary>
    /// Messages in arrival order; this list is the saved state, and the others lookups scan it
    /// linearly.
    /// </summary>
    public List<MessageData> messages = new List<MessageData>();

    private Model m;
    /// <summary>
    /// The day-event handlers it subscribes have empty bodies. Initialising loaded messages assigns
    /// a uid to any message still at 0 and re-adds promotion uids to levelUpMessages.
    /// </summary>
    public void Init(Model m)
    {
        this.m = m;
        m.dateAndTimeData.OnNewDay += OnNewDay;
        m.dateAndTimeData.OnPreDaySummary += OnPreDaySummary;

        foreach (MessageData md in messages)
        {
            md.Init(m, levelUpMessages);
        }

    }

    public List<MessageData> GetMessages()
    {

        return messages;
    }

    private void OnPreDaySummary()
    {
        
    }

    internal bool IsMessageExists(int lastSelected)
    {
        foreach (MessageData md in messages)
        {
            if(md.uid == lastSelected)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The first message with this id decides the result; it is false when no message matches or
    /// the message has no trade.
    /// </summary>
    internal bool IsTradeComplete(string id)
    {
        foreach (MessageData md in messages)
        {
            if (md.id == id)
            {
                return md.trade != null && md.trade.complete;
            }
        }
        //possible that trade has been cleaned up
        return false;
    }

    private void OnNewDay()
    {
        
    }

    internal MessageData GetMessage(int messageUID)
    {
        foreach (MessageData md in messages)
        {
            if (md.uid == messageUID)
            {
                return md;
            }
        }
        return null;
    }

    /// <summary>
    /// Init runs before the message is listed so it already has a uid. The window reload and badge
    /// refresh come after Add, so both include it. A forcePause message also queues a ForcedPause
    /// that carries it.
    /// </summary>
    internal void LogMessage(MessageData mData)
    {
        if (mData.forcePause)
        {
            //forced pause if it's a game ending message
            m.dateAndTimeData.AddForcedPausedState(new ForcedPause() { statementCode = "newMessage", image = "message", ignoreColorBlock = true, message = mData });
        }
        mData.Init(m, levelUpMessages);
        messages.Add(mData);
        RenderThread.Do(MessageWindow.UpdateValuesId, () =>
        {
            SingletonPrefab<Backbone>.instance.gameUI.messageWindow.Reload();
        });

        RefreshNewMessageCountModel();
    }

    /// <summary>
    /// The count is taken here and passed into the render closure as a number, so the UI code does
    /// not read the list.
    /// </summary>
    public void RefreshNewMessageCountModel()
    {
        int newMessages = GetNewMessageCount();

        RenderThread.Do(SetNumberOfNewMessagesId, () =>
        {
            SingletonPrefab<Backbone>.instance.gameUI.gameBar.SetNumberOfNewMessages(newMessages);
        });
    }

    private int GetNewMessageCount()
    {
        int ret = 0;
        foreach (MessageData md in messages)
        {
            if (md.isNew)
            {
                ret++;
            }
        }
        return ret;
    }


    public void LogNotFedEvent(ObjectData o)
    {
        //lets not do this for now, it would be every day and thats just silly
    }

    /// <summary>
    /// Prestige is taken off basePrestige before the settings check, so it is lost even when the
    /// message is suppressed. This applies only to animals that are not babies and have a positive
    /// prestige. For example, prestige 5 lowers basePrestige by 5, and the fourth insert becomes
    /// SS.Get("deathEventInsert", 5). Eggs and fry use their own setting, and a null cause becomes
    /// the localised natural-causes text.
    /// </summary>
    internal void LogDeath(ObjectData o, string cause)
    {
        int prestige = 0;

        if (o.animal != null)
        {
            AnimalStats stats = o.Get<AnimalStats>(Events.GetAnimalStats);

            if (stats.prestige != null && stats.prestige.value > 0 && stats.baby == null)
            {
                prestige = stats.prestige.value;
                m.playerData.resources.basePrestige -= prestige;
            }
            
        }

        if (IsEggOrFry(o))
        {
            if (GlobalSave.instance.eggFryAutopsyMessageSetting == -1)
            {
                return;
            }
        }
        else if (GlobalSave.instance.autopsyMessageSetting == -1)
        {
            return;
        }

        if (cause == null)
        {
            cause = SS.Get("deathNaturalCauses");
        }

        
        // Insert order: name, cause, "*" plus spec id, prestige text or empty, bare spec id, host
        // name, host.
        MessageData mData = new MessageData() { id = "deathEvent",inserts = new List<string>() {
                o.name,
                cause,
            "*" + o.GetSpec().id,
            prestige > 0 ? SS.Get("deathEventInsert",prestige) : string.Empty,
            o.GetSpec().id,
            o.hosting.hostObject.name,
            ""+o.hosting.host
            }
        };

        mData.isNew = true;
        LogMessage(mData);
    }

    /// <summary>
    /// Shares pregnancyMessageSetting with LogAnimalPregnant, so one setting silences both.
    /// </summary>
    internal void LogPregnancyLoss(ObjectData o, string cause)
    {
        if(GlobalSave.instance.pregnancyMessageSetting == -1)
        {
            return;
        }

        if (cause == null)
        {
            cause = SS.Get("deathNaturalCauses");
        }

        MessageData mData = new MessageData()
        {
            id = "pregnancyLossEvent",
            inserts = new List<string>() {
                o.name,
                cause,
            "*" + o.GetSpec().id,
            o.uid+"",
            o.hosting.hostObject.name,
            ""+o.hosting.host
            }
        };

        mData.isNew = true;
        LogMessage(mData);
    }

    /// <summary>
    /// Compares ExtensionMethods.End of the modified id with 3 to "egg" or "fry", choosing the
    /// egg/fry autopsy setting in LogDeath.
    /// </summary>
    private bool IsEggOrFry(ObjectData o)
    {
        string id = ExtensionMethods.End(o.GetModifiedId(), 3);

        return id == "egg" ||
            id == "fry";
    }

    internal void LogDestruction(ObjectData o, string cause)
    {
        if (GlobalSave.instance.destructionMessageSetting == -1)
        {
            return;
        }

        MessageData mData = new MessageData()
        {
            id = "destructionEvent",
            inserts = new List<string>() {
                o.name,
                cause,
            "*"+ o.GetSpec().id,
            o.GetSpec().id,
            o.hosting.hostObject.name,
            ""+o.hosting.host
            }
        };

        mData.isNew = true;
        LogMessage(mData);
    }

    /// <summary>
    /// Key passed with the badge update to RenderThread.Do.
    /// </summary>
    public static string SetNumberOfNewMessagesId = "SetNumberOfNewMessagesId";

    /// <summary>
    /// The mother is passed as an object but the father only as a name.
    /// </summary>
    internal void LogSpawn(ObjectData parentA, string fatherName, ObjectData child)
    {
        if (GlobalSave.instance.spawnMessageSetting == -1)
        {
            return;
        }

        MessageData mData = new MessageData()
        {
            id = "spawnEvent",
            inserts = new List<string>() {
                parentA.name,
                fatherName,
                "*"+child.GetSpec().id,
                child.name,
                child.uid+"",
                child.hosting.hostObject.name,
                ""+child.hosting.host
            }
        };

        mData.isNew = true;

        LogMessage(mData);

    }

    /// <summary>
    /// Uses the same inserts as LogEggHatch under a different id and setting; GetHowManyCompound
    /// phrases the count.
    /// </summary>
    internal void LogFryGrowth(ObjectData child, ObjectSpec grownInto, int howMany)
    {
        if(GlobalSave.instance.fryGrowMessageSetting == -1)
        {
            return;
        }

        MessageData mData = new MessageData()
        {
            id = "fryGrowthEvent",
            inserts = new List<string>() {
                child.name,
                GetHowManyCompound(howMany,grownInto.GetModifiedId()),

                "*"+grownInto.GetModifiedId(),
                child.hosting.hostObject.name,
                ""+child.hosting.host
            }
        };

        mData.isNew = true;

        LogMessage(mData);
    }

    internal void LogEggHatch(ObjectData child,ObjectSpec grownInto,int howMany)
    {
        if (GlobalSave.instance.eggHatchMessageSetting == -1)
        {
            return;
        }
        MessageData mData = new MessageData()
        {
            id = "eggHatchEvent",
            inserts = new List<string>() {
                child.name,
               GetHowManyCompound(howMany,grownInto.GetModifiedId()),

                "*"+grownInto.GetModifiedId(),
                child.hosting.hostObject.name,
                ""+child.hosting.host
            }
        };

        mData.isNew = true;

        LogMessage(mData);
    }

    /// <summary>
    /// Picks the singular key only when howMany is 1. For example, 3 uses the plural key with 3 and
    /// the localised name for id.
    /// </summary>
    private string GetHowManyCompound(int howMany,string id)
    {
        if(howMany == 1)
        {
            return SS.Get("grownIntoHowManyCompoundStringSingle",howMany,SS.Get(id));
        }

        return SS.Get("grownIntoHowManyCompoundString", howMany, SS.Get(id));
    }

    /// <summary>
    /// The second insert is the target's raw modified id, not a localised name.
    /// </summary>
    internal void LogBabyCantGrow(ObjectData child, ObjectSpec grownInto)
    {
        if(GlobalSave.instance.cannotGrowMessageSetting == -1)
        {
            return;
        }

        MessageData mData = new MessageData()
        {
            id = "babyCannotGrowEvent",
            inserts = new List<string>() {
                child.name,
                grownInto.GetModifiedId(),
                "*"+child.GetModifiedId(),
                child.hosting.hostObject.name,
                ""+child.hosting.host
            }
        };

        mData.isNew = true;

        LogMessage(mData);
    }

    internal void LogAnimalCantGrow(ObjectData child)
    {
        if (GlobalSave.instance.cannotGrowMessageSetting == -1)
        {
            return;
        }
        MessageData mData = new MessageData()
        {
            id = "animalCannotGrowEvent",
            inserts = new List<string>() {
                child.name,
                "*"+child.GetModifiedId(),
                child.hosting.hostObject.name,
                ""+child.hosting.host
            }
        };

        mData.isNew = true;

        LogMessage(mData);
    }

    internal void LogAnimalPregnant(ObjectData parent)
    {
        if (GlobalSave.instance.pregnancyMessageSetting == -1)
        {
            return;
        }


        MessageData mData = new MessageData()
        {
            id = "pregnancyEvent",
            inserts = new List<string>() {
                parent.name,
                parent.uid+"",
                "*"+parent.GetModifiedId(),
                parent.hosting.hostObject.name,
                ""+parent.hosting.host
            }
        };

        mData.isNew = true;

        LogMessage(mData);
    }

    /// <summary>
    /// Staff uids that currently have a promotion message. Filled by StaffLevel and Init, and
    /// emptied by DeleteMessage, DeleteMessagesOfType and RemoveLevelUpMessage.
    /// </summary>
    private HashSet<int> levelUpMessages = new HashSet<int>();

    /// <summary>
    /// Immobile objects are skipped; anything that gets past that check is read through o.animal.
    /// The fourth insert holds the eating-size line only when the animal eats something. Because of
    /// the early returns, the "fully_grown" global value is also skipped when growth messages are
    /// off or the object is immobile.
    /// </summary>
    public void LogGrowthEvent(ObjectData o,int stageNumber)
    {
        if (GlobalSave.instance.growthMessageSetting == -1)
        {
            return;
        }

        if (o.immobile != null)
        {
            //non issue - Putting a noise when a plant grows is creepy

            return;
        }

        MessageData mData = new MessageData()
        {
            id = "growthEvent",
            inserts = new List<string>() {
                o.name,
                o.animal.stage.size+"",
                "*"+o.GetSpec().id,
                (o.animal.GetAnimalStats().eater != null && o.animal.GetAnimalStats().eater.EatsSomething()) ? SS.Get("growthEvent.optional",o.name,AnimalStats.MaxEatSize(o,AnimalStats.FishEater.GetSizeRatio())): string.Empty,
                o.uid+"",
            }
        };

        mData.isNew = true;
        mData.animateGrowth = true;
        LogMessage(mData);
        

        
        

        if (o.animal.IsFullyGrown())
        {

            RenderThread.Do(() =>
            {
                GlobalSave.instance.AddValue("fully_grown");
            });
        }
    }

    /// <summary>
    /// Goes through LogDeath, so prestige loss and the death settings apply to eaten animals as
    /// well.
    /// </summary>
    internal void LogEatenBy(ObjectData other, ObjectData eater)
    {
        LogDeath(other, SS.Get("eatenDeath",eater.name));
    }

    /// <summary>
    /// Logs once per staff uid until its message is removed. If levelUpPops is set, that promotion
    /// forces a pause and clears the flag, so only the first promotion pops. Later ones become
    /// ordinary messages marked isNew, which the pausing one is not.
    /// </summary>
    internal void StaffLevel(ObjectData o)
    {
        if (!levelUpMessages.Contains(o.uid))
        {        
            if (m.gameParameters.levelUpPops)
            {
                MessageData pauseData = new MessageData()
                {
                    id = "levelUpStaff",
                    inserts = new List<string>() {
                        o.name
                    },
                    forcePause = true,
                    levelUp = o.uid
                };
                LogMessage(pauseData);

                m.gameParameters.levelUpPops = false;
            }
            else { 
                MessageData mData = new MessageData()
                {
                    id = "levelUpStaff",
                    inserts = new List<string>() {
                        o.name
                    },
                    isNew = true,
                    levelUp = o.uid
                };
                LogMessage(mData);
            }
            
            levelUpMessages.Add(o.uid);
        }
        
    }

    /// <summary>
    /// Stops at the first message with this uid. It removes the message only if it is tidyable,
    /// ignoring the unread flag, or is a promotion; otherwise the message stays. The badge is not
    /// refreshed here.
    /// </summary>
    internal void DeleteMessage(int messageUID)
    {

        for (int i =0;i < messages.Count;i++)
        {

            MessageData md = messages[i];
            if(md.uid == messageUID)
            {
                if (md.IsTidyable(true) || md.id == "levelUpStaff")
                {
                    levelUpMessages.Remove(md.levelUp);
                    messages.RemoveAt(i);
                }
                
                return;
            }
        }
    }

    /// <summary>
    /// After RemoveAt, i-- makes the loop re-check the element that shifted into slot i. Messages
    /// whose type is null are never matched by a non-null type.
    /// </summary>
    internal void DeleteMessagesOfType(string messageTypeToDelete)
    {
        for (int i = 0; i < messages.Count; i++)
        {

            MessageData md = messages[i];

            if(md.GetMessageType() == messageTypeToDelete)
            {
                levelUpMessages.Remove(md.levelUp);
                messages.RemoveAt(i);
                i--;
            }
        }
        RefreshNewMessageCountModel();
    }

    /// <summary>
    /// Removes every promotion message for this staff member and frees the uid, so StaffLevel can
    /// log for it again.
    /// </summary>
    internal void RemoveLevelUpMessage(ObjectData staffObject)
    {
        for (int i = 0; i < messages.Count; i++)
        {
            if(messages[i].levelUp == staffObject.uid)
            {
                levelUpMessages.Remove(staffObject.uid);
                messages.RemoveAt(i);
                i--;
            }
        }
    }
}
