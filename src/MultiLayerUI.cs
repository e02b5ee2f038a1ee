/*
 * Handlers that switch EasyTouch's auto-select and picked-object updates and add or remove layers
 * 8, 9 and 10 from its 3D pickable mask.
 */
using UnityEngine;

public class MultiLayerUI : MonoBehaviour
{
	#region Public methods
	public void SetAutoSelect(bool value)
	{
		EasyTouch.SetEnableAutoSelect(value);
	}
	
	public void SetAutoUpdate(bool value)
	{
		EasyTouch.SetAutoUpdatePickedObject(value);
	}
	
	
	public void Layer1(bool value)
	{
		// The current mask is read first so other layers keep their state.
		LayerMask pickableLayer = EasyTouch.Get3DPickableLayer();
		
		if ( value){
			pickableLayer = pickableLayer | (1 << 8); // take this layer
		}
		else{
			pickableLayer = ~pickableLayer;// invert
			// Inverting, setting the bit and inverting back clears only this layer: a mask of 1792
			// (layers 8 to 10) becomes 1536.
			pickableLayer = ~(pickableLayer |(1 << 8)); // take this layer			
		}	
		EasyTouch.Set3DPickableLayer(pickableLayer);
	}
	
	
	public void Layer2(bool value)
	{
		LayerMask pickableLayer = EasyTouch.Get3DPickableLayer();
	
		if ( value){
			pickableLayer = pickableLayer | (1 << 9); // take this layer
		}
		else{
			pickableLayer = ~pickableLayer;// invert
			pickableLayer = ~(pickableLayer |(1 << 9)); // take this layer			
		}	
		EasyTouch.Set3DPickableLayer(pickableLayer);		
	}
	
	
	public void Layer3(bool value)
	{
		LayerMask pickableLayer = EasyTouch.Get3DPickableLayer();
	
		if ( value){
			pickableLayer = pickableLayer | (1 << 10); // take this layer
		}
		else{
			pickableLayer = ~pickableLayer;// invert
			pickableLayer = ~(pickableLayer |(1 << 10)); // take this layer			
		}	
		EasyTouch.Set3DPickableLayer(pickableLayer);		
	}
	#endregion
}
