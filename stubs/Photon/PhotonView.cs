// Stand-in for Photon PUN classic's PhotonView: a view id, its owner (the local client unless handed to another id), and RPC calling the named method on this object's scripts for the targets that include the local client; what goes to the other clients (there are none) is kept for the host.
using System;
using System.Collections.Generic;
using UnityEngine;

public class PhotonView : Photon.MonoBehaviour {
	static int lastViewID;

	[NonSerialized] int id;
	[NonSerialized] bool ownerTransferred;
	[NonSerialized] int transferredOwnerId;

	public int viewID {
		get {
			if (id == 0) id = ++lastViewID;
			return id;
		}
	}

	public int ownerId { get { return ownerTransferred ? transferredOwnerId : PhotonNetwork.player.ID; } }

	public PhotonPlayer owner { get { return ownerId == PhotonNetwork.player.ID ? PhotonNetwork.player : null; } }

	public void TransferOwnership(int newOwnerId) {
		ownerTransferred = true;
		transferredOwnerId = newOwnerId;
	}

	/// Host side: the RPCs sent to the other clients, in order; a host may hand them to another copy of the view's object.
	public static List<KeyValuePair<string, object[]>> sentToOthers = new List<KeyValuePair<string, object[]>>();

	public void RPC(string methodName, PhotonTargets target, params object[] parameters) {
		if (target == PhotonTargets.Others) {
			sentToOthers.Add(new KeyValuePair<string, object[]>(methodName, parameters));
			return;
		}
		if (target == PhotonTargets.MasterClient && !PhotonNetwork.isMasterClient) return;
		bool found = false;
		foreach (UnityEngine.MonoBehaviour mb in gameObject.GetComponents<UnityEngine.MonoBehaviour>())
			if (PhotonNetwork.call(mb, methodName, parameters)) found = true;
		if (!found)
			Debug.LogError("PhotonView with ID " + viewID + " has no method \"" + methodName + "\" taking " + parameters.Length + " argument(s)!");
	}
}
