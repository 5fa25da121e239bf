/*
 * Runs an entrance each update. While open, it spawns an object of spec.creates at a free walkable
 * coord of the enter zone on a game-speed countdown and charges the entrance price. While closed,
 * it periodically sends every guest home. Objects passed to AddToEnterQueue are placed at once or
 * queued, and the queue is tried at most once per 60 updates. objectUIDsTryingToEnter is the form
 * kept across loads; Load rebuilds objectsTryingToEnter from it, so both queues must be enqueued
 * and dequeued together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;

public class EntranceData : ObjectDataChild
{
    private const float Slowdown = 1000;
    const float GuestNumberUpscaler = 1.35f;
    /// <summary>
    /// Can go below zero. Adding one interval keeps the overshoot, so the spawn rhythm does not
    /// drift.
    /// </summary>
    public int ticksUntilNextGuest = 0;
    public bool open;
    public bool lockedClosed;

    /// <summary>
    /// Parallel to objectsTryingToEnter, entry for entry.
    /// </summary>
    public Queue<int> objectUIDsTryingToEnter = new Queue<int>();

    Queue<ObjectData> objectsTryingToEnter = new Queue<ObjectData>();

    public int queueCounter;

    public int sendHomeCounter;

    EntranceSpec spec;

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Load, Load);
        o.OnUpdate += Update;
        o.model.AddUpdateObject(o);
        o.RegisterDo<ObjectData>(this, Events.ObjectLeavingAquarium, ObjectLeavingAquarium);
        o.RegisterDo<ObjectData>(this, Events.StaffLeavingAquarium, StaffLeavingAquarium);
        spec = o.GetSpec().entrance;
    }

    private void Load()
    {
        foreach(var idTR in objectUIDsTryingToEnter)
        {
            objectsTryingToEnter.Enqueue(o.model.GetObjectByUID(idTR));
        }
        o.Do<AnimationData>(Events.SetAnimation, AnimationData.Create("static"));
    }

    private void Update()
    {
        if(open)
        {
            ticksUntilNextGuest -= ModelThread.GetGameSpeed();

            // If no coord is free, the countdown is not refilled, so a spawn is retried every
            // update until one succeeds.
            if(ticksUntilNextGuest <= 0 && CreateObject())
                ticksUntilNextGuest += GetTicksBetweenGuests();
        }
        else
        {
            // Counts plain updates rather than game speed, firing every
            // Parameters.values.sendHomePeriod updates.
            sendHomeCounter--;
            if(sendHomeCounter <= 0)
            {
                SendHomeOrStopAllGuests(true);
                sendHomeCounter += Parameters.values.sendHomePeriod;
            }
        }
        queueCounter--;
        if(queueCounter <= 0 && objectsTryingToEnter.Count > 0)
        {
            // Both queues are dequeued only when a free coord exists. The 60-update wait restarts
            // either way.
            Coord nextCoord = GetRandomFreeEntranceCoord();
            if (nextCoord  != null)
            {
                var ob = objectsTryingToEnter.Dequeue();
                o.model.PlaceObjectAtCoordWithAngle(ob, nextCoord, o.Get<int>(Events.GetAngle));
                objectUIDsTryingToEnter.Dequeue();
            }
            queueCounter = 60;
        }

    }

    /// <summary>
    /// TicksInHour divided by the entrance rate, rounded: a rate of 4 gives a gap of a quarter of
    /// TicksInHour.
    /// </summary>
    private int GetTicksBetweenGuests()
    {
        return Mathf.RoundToInt(DateAndTimeData.TicksInHour / GetEntranceRate());
    }

    private float GetEntranceRate()
    {
        return o.model.gameParameters.GetEntranceRate(o.model.playerData.resources.GetFractionalRankNumber());
    }

    internal void SetOpen()
    {
        open = true;
    }

    private int GetEntrancePrice()
    {
        return o.model.playerData.resources.GetEntrancePrice();
    }

    private bool CreateObject()
    {
        Coord newCoordinate = GetRandomFreeEntranceCoord();
        if(newCoordinate != null)
        {
            o.model.CreateFree(spec.creates, newCoordinate, o.Get<int>(Events.GetAngle));
            o.Do<string>(Events.PlaySound, "create");
            if(!o.model.gameParameters.noEntrancePrice)
                o.model.playerData.resources.ChangeMoneyAt(GetEntrancePrice(), newCoordinate.ToVector() + new Vector3(0, 2, 0), ResourceData.MoneyType.EntranceTickets);
            RenderThread.Do(delegate{GlobalSave.instance.AddValue("guests");});
            
            return true;
        }
        return false;
    }

    public Coord GetRandomFreeEntranceCoord()
    {
        // Returns the first walkable coord the cycle yields, or null when the zone has none free.
        foreach(Coord coord in o.map.CycleWorldCoords(spec.enterZone))
        {
            if (o.model.pathfinding.IsWalkable(coord))
                return coord;
        }
        return null;
    }

    private void ObjectLeavingAquarium(ObjectData leavingObject)
    {
        o.model.RemoveObject(leavingObject);
    }

    private void StaffLeavingAquarium(ObjectData leavingObject)
    {
        leavingObject.RemoveFromGameWorld(true);
    }

    /// <summary>
    /// Picks an index from RandomRange and walks the set, counting down to that element. With an
    /// empty set, it logs a warning and returns null.
    /// </summary>
    internal CoordAngle GetRandomLeaveCoordAngle()
    {
        HashSet<CoordAngle> validLeaves = o.map.GetWorldCoordsWithAngle(spec.leaveZone);

        int coordIndex = o.model.RandomRange(0, validLeaves.Count);

        foreach(CoordAngle entranceCoord in validLeaves)
        {
            if(coordIndex <= 0)
            {
                return entranceCoord;
            }

            coordIndex--;
        }
        validLeaves.ReturnToHashSetPool();
        UnityEngine.Debug.LogWarning("Warning: No leave coords in object's map. " + o.ToString());
        return null;
    }

    internal IEnumerable<Coord> CycleAllWalkableCoords()
    {
         return o.map.CycleWorldCoords(spec.enterZone, spec.leaveZone);
    }

    /// <summary>
    /// Places the object immediately when a coord is free; otherwise it waits in both queues for
    /// Update.
    /// </summary>
    internal void AddToEnterQueue(ObjectData enteringObject)
    {
        Coord newCoordinate = GetRandomFreeEntranceCoord();

        if(newCoordinate != null)
        {
            o.model.PlaceObjectAtCoordWithAngle(enteringObject, newCoordinate, o.Get<int>(Events.GetAngle));
            return;
        }
        objectsTryingToEnter.Enqueue(enteringObject);

        objectUIDsTryingToEnter.Enqueue(enteringObject.uid);
    }

    /// <summary>
    /// Closing sends every guest home, and opening clears each guest's current pathfind.
    /// </summary>
    internal void ToggleOpen()
    {
        open = !open;
        SendHomeOrStopAllGuests(!open);
    }

    private void SendHomeOrStopAllGuests(bool sendHome)
    {
        foreach(ObjectData guest in o.model.GetObjectsByHasSpec("guest"))
        {
            if(sendHome)
                guest.guest.HeadToExit(GuestData.Moodlet.None, true);
            else
                guest.free.move.currentPathfind = null;
        }
    }
}

public class EntranceSpec : AbstractObjectSpec
{
    /// <summary>
    /// Zone characters looked up in the object's map for spawning and leaving coords.
    /// </summary>
    public char enterZone;
    public char leaveZone;
    public string creates;
    
    public override void CreateData(ObjectData o)
    {
        if(o.entrance == null)
            o.entrance = new EntranceData();
    }
}
