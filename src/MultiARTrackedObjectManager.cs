/*
 * After each frame's updates, collects the visible markers, plus any barcode markers that match
 * the static QRCode, and passes the list to OnScanARMarker. Book codes raised by ARController are
 * forwarded to OnScanBookCode.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using ARBookStore;

public class MultiARTrackedObjectManager : MonoBehaviour
{
	public delegate void ARMarkerDelegate(List<ARMarker> list);
	public ARMarkerDelegate OnScanARMarker;

	public delegate void BookCodeDelegate(string code);
	public BookCodeDelegate OnScanBookCode;

	/// <summary>
	/// Parsed as an integer every frame. A value that is not numeric is ignored.
	/// </summary>
	public static string QRCode;
	public static bool isCreatingSourcePlayUI = false;

	private bool scanQuestion = false;

	[SerializeField]
	private AROrigin origin;

	[SerializeField]
	private ARController arController;

	private void Start() {
		// The handler is added in Start and never removed.
		arController.scanBookCode += delegate (string code) {
			Debug.Log(code);
			if(OnScanBookCode != null)
				OnScanBookCode.Invoke(code);
		};
	}

	private void LateUpdate() {
		if(!Application.isPlaying) {
			return;
		}
		if(origin == null) {
			return;
		}
		var markers = this.Get<MarkerManger>().GetMarkers();
		// Stops here when the book has no markers.
		if(markers.FirstOrDefault() == null) {
			return;
		}
		List<ARMarker> marksInView = markers.Where(o => o.Visible).ToList();

		int qrCode;
		// QRCode "12" adds every marker with BarcodeID 12 even when it is not visible. A marker
		// that is both visible and matching appears twice in the list.
		if(!string.IsNullOrEmpty(QRCode) && int.TryParse(QRCode, out qrCode)) {
			List<ARMarker> qrMarkers =
				markers.Where(o =>
					o.MarkerType == MarkerType.SquareBarcode
					&& o.BarcodeID == qrCode
					).ToList();
			marksInView.AddRange(qrMarkers);
		}

		// The callback fires only when at least one marker was collected.
		if(marksInView.Count >= 1) {
			if(OnScanARMarker != null) {
				OnScanARMarker(marksInView);
			}
		}
	}
}
