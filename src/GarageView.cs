/*
 * Ties the garage camera to the tank list, switching the camera on or off as the list is shown,
 * hidden or cleared.
 */
using UnityEngine;

public class GarageView : MonoBehaviour
{
	// Camera pointed at the garage
	public Camera garageCamera;
	public GarageTanksListManager listManager;

	public void Start()
	{
		if (garageCamera == null)
		{
			GADebug.Error("GarageView::Start garageCamera == null");
		}
		if (listManager == null)
		{
			GADebug.Error("GarageView::Start listManager == null");
		}		
	}

	/// <summary>
	/// Returns the selected tank's object name, or "&lt;unknown&gt;" when there is no list manager
	/// or no tank is selected yet.
	/// </summary>
	public string GetCurrentTank()
	{
		if (listManager != null && listManager.currentTank != null)
		{
			return listManager.currentTank.name;
		}
		return "<unknown>";
	}

	public void Show()
	{
		garageCamera.enabled = true;
		listManager.Show();
	}

	public void Hide()
	{
		garageCamera.enabled = false;
		listManager.Hide();
	}

	/// <summary>
	/// Clear also turns the camera off, as Hide does.
	/// </summary>
	public void Clear()
	{
		garageCamera.enabled = false;
		listManager.Clear();
	}
}
