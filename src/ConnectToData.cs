/*
 * Keeps the UIDs of the objects this one is linked to, within the tag and limit set by
 * ConnectToSpec. Links are added through the ConnectTo event. Each link registers a
 * RemovedFromGameWorld callback on the other object that raises DisconnectObjectFromConnector
 * here. When this object leaves the world, its UIDs are moved late into a temporary list. After
 * ReturnedToPreviousPosition, AddedToGameWorld replays them; otherwise it opens the pipe connector
 * tool from this object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class ConnectToData : ObjectDataChild{
	public List<int> connectedToUID = new List<int>();
	ConnectToSpec spec;
	List<int> _tempConnectedToUID;

	/// <summary>
	/// Created on first use. It holds UIDs only between removal from the world and the next
	/// AddedToGameWorld, which clears it.
	/// </summary>
	List<int> tempConnectedToUID {
		get {
			if (_tempConnectedToUID == null) {
				_tempConnectedToUID = new List<int>();
			}
			return _tempConnectedToUID;
		}
	}

	[JsonIgnore]
	public Func<ObjectData, bool> OtherCanConnectChecks;

	public override void RegisterCallbacks(){
		o.RegisterDo (this, Events.Load, Load);
		o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
		o.RegisterDo(this, Events.ConnectTo, ConnectTo);
		o.RegisterGet(this, Events.CanConnectTo, CanConnectTo);
		o.RegisterGet(this, Events.GetPumpRange, GetRange);
		o.RegisterGet(this, Events.GetConnectedTo, GetConnectedTo);
		o.RegisterDo(this, Events.ReturnedToPreviousPosition, ReturnedToPreviousPosition);
	
		o.RegisterGet(this, Events.GetStickers, GetStickers);

		o.RegisterGet(this, Events.GetLineType, GetLineType);

		o.RegisterGet(this, Events.GetConnectedObjects, GetConnectedObjects);
		o.RegisterGet(this, Events.GetConnectLimit, GetConnectLimit);
		o.RegisterGet(this, Events.GetConnectLabel, GetConnectLabel);
		o.RegisterDo(this, Events.DisconnectObjectFromConnector, DisconnectObjectFromConnector);

		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
		spec = o.GetSpec().connectTo;
	}

	void Create(){
		o.model.systemManager.CreateSystemNode(o);
	}
		
	void Load(){
		for (int i = 0; i < connectedToUID.Count; i++){
			ObjectData other = o.model.GetObjectByUID(connectedToUID[i]);
			// Drops UIDs whose object no longer resolves, or every UID if this object is not in
			// the world. The i-- keeps the index on the element shifted into place by RemoveAt.
			if (other == null || !o.inGameWorld){
				connectedToUID.RemoveAt(i);
				i--;
			} else {
				RegisterOnRemoveCallback (other);
			}
		}
	}

	bool returned;
	void ReturnedToPreviousPosition(){
		returned = true;
	}

	void AddedToGameWorld(){
		// Links are restored only when the object was returned to its previous position. Restoring
		// through ConnectToUID raises the ConnectTo event, so every ConnectTo handler runs again.
		if (returned && tempConnectedToUID.Count > 0){
			foreach (var uid in tempConnectedToUID){
				ConnectToUID(uid);
			}
		} else {
			// Tool switching is queued on the render thread. The current tool is handed to
			// SetStartObjectAndTool before PipeConnectorTool replaces it.
			RenderThread.Do(delegate {
				PipeConnectorTool.instance.SetStartObjectAndTool(o, Backbone.instance.control.currentTool);
				Backbone.instance.control.currentTool = PipeConnectorTool.instance;
			});
		}
		returned = false;
		tempConnectedToUID.Clear();
	}

	bool CanConnectTo (ObjectData other){
		if (OtherCanConnectChecks != null){
			// Each delegate in the chain is invoked separately because invoking the multicast
			// delegate directly would return only the last result. Every check must pass.
			foreach (var d in OtherCanConnectChecks.GetInvocationList())
			{
				if (!((Func<ObjectData, bool>) d).Invoke(other))
				{
					return false;
				}
			}
		}

		// Example: limit 2 with one link, and the other object is tagged and not yet linked, so
		// the result is true.
		return other.HasTag(spec.connectToTag) && connectedToUID.Count < spec.limit && !connectedToUID.Contains(other.uid);
	}

	int GetRange (){
		return spec.range;
	}

	int GetConnectedTo (){
		// Only the first link is reported, and 0 stands for none.
		if (connectedToUID.Count == 0) {
			return 0;
		}
		return connectedToUID[0];
	}

	void ConnectToUID(int uid){
		ObjectData other = o.model.GetObjectByUID (uid);
		if (other != null){
			o.Do (Events.ConnectTo, other);
		}
	}

	void ConnectTo (ObjectData connectedTo){
		connectedToUID.Add(connectedTo.uid);
		RegisterOnRemoveCallback(connectedTo);
	}

	void RemovedFromGameWorld(){
		RenderThread.Do(delegate {
			PipeConnectorTool.instance.RemoveLineAssociatedWith(o);
		});
		foreach  (var uid in connectedToUID){
			UnregisterOnRemoveCallback(o.model.GetObjectByUID(uid));
		}
		// The UIDs move to the temporary list late in the model step, so a later AddedToGameWorld
		// after a return can relink them.
		ModelThread.DoLate(delegate {
			tempConnectedToUID.AddRange(connectedToUID);
			connectedToUID.Clear();
		});
	}

	List<StickerData> GetStickers () {
		return spec.GetStickers(o.model);
	}

	internal List<ObjectData> GetConnectedObjects() {
		// The list comes from ListPool. An entry is null when its UID no longer resolves, as Load
		// shows can happen.
		var r = ListPool<ObjectData>.GetList();
		foreach(var item in connectedToUID) {
			r.Add(o.model.GetObjectByUID(item));
		}
		return r;
	}

	internal int GetConnectLimit() {
		return spec.limit;
	}

	internal string GetConnectLabel() {
		return spec.connectLabel;
	}

	internal bool IsConnectedTo(ObjectData o) {
		return connectedToUID.Contains(o.uid);
	}

	string GetLineType(){
		return "TankLine";
	}

	void RegisterOnRemoveCallback(ObjectData connectedTo){
		// The callback is registered with this instance as owner, which is what
		// UnregisterEvent(this, ...) later matches.
		connectedTo.RegisterDo(this, Events.RemovedFromGameWorld, delegate {
			o.Do(Events.DisconnectObjectFromConnector, connectedTo);
		});
	}

	void UnregisterOnRemoveCallback(ObjectData connectedTo) {
		connectedTo.UnregisterEvent(this, Events.RemovedFromGameWorld);
	}

	internal void DisconnectObjectFromConnector(ObjectData other) {
		if (other == null) {
			Debug.LogError("Error: Trying to disconnect object from connect to, but object is null");
			return;
		}
		if(!connectedToUID.Contains(other.uid)) {
			Debug.LogError("Error: Trying to disconnect object from connect to, but it is not connected");
			return;
		}
		connectedToUID.Remove(other.uid);
		// This usually runs inside the other object's RemovedFromGameWorld callback, so changing
		// that object's registrations is deferred to late in the step.
		ModelThread.DoLate(delegate {
			UnregisterOnRemoveCallback(other);
		});
	}
}
