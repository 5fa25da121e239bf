/*
 * Tracks what the player is carrying as a stack of CarryData records: each holds an object's uid
 * plus where it came from, and the top record is the object the carry tool holds. Picking up
 * pushes a record, removes the object from the world and hands it to CarryTool; placing pops and
 * hands over the next item. ReturnAll restores every carried object to its recorded host,
 * coordinate and angle. The same return also runs when home time arrives with a tank or animal on
 * top. Init must run first so the model and the home-time handler are set.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class HandData
{
    /// <summary>
    /// Cached list of carried objects, built by GetObjectsInHand; every stack change sets it to
    /// null to mark it stale.
    /// </summary>
    public List<ObjectData> handObjects;
    /// <summary>
    /// Marked JsonIgnore, so the carry stack is not written out by Json.NET.
    /// </summary>
    [JsonIgnore]
    public Stack<CarryData> hand = new Stack<CarryData>();

    private Model model;

   

    public void Init(Model model)
    {
        this.model = model;
        model.dateAndTimeData.OnHomeTime += OnHomeTime;
    }

    /// <summary>
    /// Acts only when the top item is a tank or an animal. It calls ReturnAllModelThread directly
    /// rather than queuing it, then deselects the carry tool on the render thread.
    /// </summary>
    private void OnHomeTime()
    {
        if(hand.Count > 0) {
            ObjectData currentObject = model.GetObjectByUID(hand.Peek().uid);
            if (currentObject != null)
            {
                if (currentObject.tank != null || currentObject.animal != null)
                {

                    ReturnAllModelThread();

                    // weird catch all for drag tools 
                    RenderThread.Do(() =>
                    {
                        CarryTool.instance.DeselectToolExternal();

                    });
                }
            }
        }
    }

    /// <summary>
    /// Records the object's origin before RemoveFromGameWorld, so the record reflects its place in
    /// the world. A coordinate and angle are kept only for immobile objects, and a host uid only
    /// when it is hosted. Objects outside the world, such as message items, are flagged instead, so
    /// returning them does not place them.
    /// </summary>
    public void AddObjectToHand(ObjectData o, MouseTool returnTool)
    {
        CarryData c = new CarryData(o);

        if (!o.inGameWorld)
        {
            
            c.notInGameWorld = true;
        }
        else
        {


            //we need this position if we let the player put things back where they were
            if (o.immobile!=null)
            {
                c.SetCoordAndAngle(o.Get<Coord>(Events.GetPositionCoord), o.Get<int>(Events.GetAngle));
            }

            if (o.hosting.hostObject!=null)
            {
                c.SetHost(o.hosting.hostObject);
            }
            
        }
        hand.Push(c);
        handObjects = null;
        if (o.inGameWorld)
        {
            o.RemoveFromGameWorld(true);
        }
        CarryTool.instance.SetCurrentObjectModelThread(o, returnTool);

        RenderThread.Do(() =>
        {
            SingletonPrefab<Backbone>.instance.PlaySound("pick_up_object");
        });
    }

    /// <summary>
    /// On an empty stack nothing happens. Otherwise the top record is popped and the next item, or
    /// null once empty, becomes the carry tool's object.
    /// </summary>
    internal void ItemPlacedFromHand()
    {
        if (hand.Count > 0)
        {
            hand.Pop();

            handObjects = null;

            CarryTool.instance.SetCurrentObjectModelThread(GetNextItemFromHand());
        }
    }

    public ObjectData GetNextItemFromHand()
    {
        if (hand.Count > 0)
        {
            return model.GetObjectByUID(hand.Peek().uid);
        }
        return null;
    }

    internal void CancelMove()
    {
    }

    /// <summary>
    /// A Stack enumerates from top to bottom, so the list is most recent first. An entry is null
    /// wherever the model lookup returns null.
    /// </summary>
    internal List<ObjectData> GetObjectsInHand()
    {
        if (handObjects == null)
        {
            handObjects = new List<ObjectData>();
            foreach (CarryData cd in hand)
            {
                handObjects.Add(model.GetObjectByUID(cd.uid));
            }
        }
        return handObjects;
    }

    /// <summary>
    /// ModelThread
    /// </summary>
    internal void ReturnAll()
    {
        ModelThread.Do(() =>
        {
            ReturnAllModelThread();
        });
    }

    /// <summary>
    /// Logic thread!
    /// </summary>
    private void ReturnAllModelThread()
    {
        bool messageRefreshed = false;
        foreach (CarryData cd in hand)
        {
            ObjectData o = model.GetObjectByUID(cd.uid);
            if (cd.notInGameWorld)
            {
                if (o.isFromMessage && !messageRefreshed)
                {
                    messageRefreshed = true;
                    RenderThread.Do(() =>
                    {
                        SingletonPrefab<Backbone>.instance.gameUI.newMessage.ReloadContentsGrid();
                        SingletonPrefab<Backbone>.instance.gameUI.messageWindow.ReloadContentsGrid();
                    });
                }
            }
            else
            {
                o.Do(Events.ReturnedToPreviousPosition);

                if (cd.hostUID != 0)
                {
                    ObjectData o2 = model.GetObjectByUID(cd.hostUID);
                    o.Do(Events.AttachToHost, o2);
                }
                if (cd.coord != null)
                {
                    o.Do(Events.PlaceAtCoordWithAngle, cd.coord, cd.angle);
                }
                o.AddToGameWorld(true, null);


            }
            RenderThread.Do(() =>
            {
                if (o.sound != null)
                {
                    o.sound.PlayPlaceSound(o.GetVisualObject());
                }
            });
        }     

        hand.Clear();
        handObjects = null;
    }

    

    /// <summary>
    /// A null coord and a hostUID of 0 mean there is no position and no host to restore on return.
    /// </summary>
    public class CarryData
    {
        public int uid;
        public Coord coord;
        public int angle;
        public int hostUID = 0;
        public bool notInGameWorld;

        public CarryData()
        {
        }

        public CarryData(ObjectData o)
        {
            
            uid = o.uid;
            
        }

        public CarryData SetCoordAndAngle(Coord c, int angle)
        {
            this.coord = c;
            this.angle = angle;
            return this;
        }

        public CarryData SetHost(ObjectData host)
        {
            hostUID = host.uid;
            return this;
        }


        
    }

    /// <summary>
    /// CanBePickedUp returns null when pickup is allowed, otherwise a reason that is shown as a
    /// notification, and the method returns false. An allowed object is only carried if it is alive
    /// and either in the world or from a message; otherwise it still returns true. The object goes
    /// into ModelThread.model's hand rather than this instance.
    /// </summary>
    internal bool AttemptPickUp(ObjectData objectToPickUp, MouseTool returnTool)
    {
        string cannotBePickedUpReason = objectToPickUp.CanBePickedUp();

        if (cannotBePickedUpReason == null)
        {

            if (objectToPickUp.isAlive)
            {


                if (objectToPickUp.inGameWorld || objectToPickUp.isFromMessage)
                {
                    

                    ModelThread.model.playerData.handData.AddObjectToHand(objectToPickUp, returnTool);


                }
            }
            return true;

                
            
        }

        RenderThread.Do(() =>
        {
            SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(cannotBePickedUpReason);
        });

        return false;

        
    }

    /// <summary>
    /// Linear scan of the stack by uid.
    /// </summary>
    internal bool IsInHand(ObjectData o)
    {
        foreach (CarryData cd in hand)
        {
            if(cd.uid == o.uid)
            {
                return true;
            }
        }
        return false;
    }

    public ObjectData GetFirstObject()
    {
        if (hand.Count == 0)
        {
            return null;
        }

        return model.GetObjectByUID(hand.Peek().uid);
    }

    /// <summary>
    /// The object is looked up before ItemPlacedFromHand pops it, because afterwards Peek would
    /// return the next item. Peek on an empty Stack throws InvalidOperationException.
    /// </summary>
    internal void RemoveFirstObjectFromGame()
    {
        ObjectData od = model.GetObjectByUID(hand.Peek().uid);
        
        ItemPlacedFromHand();
        model.RemoveObject(od);
        
    }
}
