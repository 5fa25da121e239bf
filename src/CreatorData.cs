/*
 * Spawns up to spec.count objects of spec.creates at its own coord and angle, one after each
 * random period. Create draws the first period; each update subtracts the game speed, and at zero
 * or below an object is made, counter rises and a new period is drawn.
 */
using UnityEngine;

public class CreatorData : ObjectDataChild {
    public int counter;
    public int period;
    CreatorSpec spec;

    public override void RegisterCallbacks() {
        o.RegisterDo(this, Events.Create, Create);
        o.OnUpdate += Update;
        o.model.AddUpdateObject(o);
        spec = o.GetSpec().creator;
    }

    void Create() {
        SetNewPeriodValue();
    }

    void SetNewPeriodValue() {
        period = o.model.RandomRange(spec.period[0], spec.period[1]);
    }

    void Update() {
        if (counter >= spec.count) return;
        // For example, a period of 100 at speed 3 fires on the 34th update.
        period -= ModelThread.GetGameSpeed();
        if (period <= 0) {
            CreateObject();
            counter++;
            SetNewPeriodValue();
        }
    }

    void CreateObject() {
        o.model.CreateFree(spec.creates, o.Get<Coord>(Events.GetPositionCoord), o.Get<int>(Events.GetAngle));
    }

}
