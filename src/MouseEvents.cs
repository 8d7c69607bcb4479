/*
 * Relays Unity's mouse messages, which arrive when the pointer interacts with this object's
 * collider, to UnityEvents wired in the Inspector. Each handler invokes its matching event and
 * skips it when the field is null.
 */
using UnityEngine;
using UnityEngine.Events;

public class MouseEvents : MonoBehaviour {
	 
	public UnityEvent onMouseEnter;
	public UnityEvent onMouseExit;
    public UnityEvent onMouseDown;
    public UnityEvent onMouseUp;
	public UnityEvent onMouseOver;
	public UnityEvent onMouseDrag;


	void OnMouseEnter(){
		if(onMouseEnter != null) 
			onMouseEnter.Invoke();
	}

	void OnMouseExit(){
		if(onMouseExit != null) 
			onMouseExit.Invoke();
	}
	void OnMouseDown(){
		if(onMouseDown != null) 
			onMouseDown.Invoke();
	}

	void OnMouseUp(){
		if(onMouseUp != null) 
			onMouseUp.Invoke();
	}

	void OnMouseOver(){
		if(onMouseOver != null) 
			onMouseOver.Invoke();
	}

	void OnMouseDrag(){
		if(onMouseDrag != null) 
			onMouseDrag.Invoke();
	}
}
