/*
 * Builds the AR markers for the current book from LogicManager's static state and caches the
 * array. With HasBarcode, it makes one square-barcode marker per book file, followed by one NFT
 * marker per name in CurrentBookMarkerFiles; otherwise it makes only the NFT markers. The array is
 * built once, so later changes to the book are not reflected. The markers are unloaded on disable.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using ARBookStore;

public class MarkerManger : MonoBehaviour {

	public static object lockObject = new object();
	private ARMarker[] markers;

	public ARMarker[] GetMarkers() {
		// Checked again inside the lock so that two concurrent callers build the array only once.
		if(markers == null) {
			lock (lockObject) {
				if(markers == null) {
					if(LogicManager.CurrentBookData != null) {
						if(LogicManager.CurrentBookData.HasBarcode) {
							List<ARMarker> markerList = new List<ARMarker>();
							foreach(MarkerFileDto file in LogicManager.CurrentBookData.Files) {
								markerList.Add(CreateBarcodeMarker(file));
							}

							List<string> NFTFiles = LogicManager.CurrentBookMarkerFiles;

							if(NFTFiles.Count > 0) {
								foreach(string file in NFTFiles) {
									markerList.Add(CreateMarker(file));
								}
							}

							markers = markerList.ToArray();
							ARController.Log("hasbarcode is done========================");
						} else {
							//Using different Marker File
							List<string> NFTFiles = LogicManager.CurrentBookMarkerFiles;

							List<ARMarker> markerList = new List<ARMarker>();
							foreach(string file in NFTFiles) {
								markerList.Add(CreateMarker(file));
							}
							markers = markerList.ToArray();
							ARController.Log("NFTFiles is done========================");
						}
					} else {
						// Without book data the cached array is empty and is not rebuilt later.
						markers = new ARMarker[]{};
					}

				}
			}
		}
		return markers;
	}

	static private ARMarker CreateMarker(string nftDataName) {
		ARMarker m = new ARMarker();
		m.NFTDataName = nftDataName;
		m.Tag = m.NFTDataName;
		m.MarkerType = MarkerType.NFT;
		m.BookFileName = nftDataName;    
		return m;
	}

	static private ARMarker CreateBarcodeMarker(MarkerFileDto mMarker) {
		// Barcode 12 gives the tag "barcode12". The marker is bound to its book file's id and
		// name.
		return new ARMarker() {
			MarkerType = MarkerType.SquareBarcode,
			Tag = "barcode" + mMarker.Barcode,
			BarcodeID = mMarker.Barcode,
			PatternWidth = 0.08f,
			UseContPoseEstimation = true,
			NFTDataName = mMarker.NFT,
			BookFile = mMarker.File.Name,
			BookFileId = mMarker.File.Id,
			BookFileName = mMarker.Name
		};
	}

	/// <summary>
	/// Unloads each marker but keeps the cached array, so GetMarkers returns the same markers
	/// afterwards.
	/// </summary>
	public void OnDisable() {
		if(markers == null) {
			return;
		}
		foreach(var m in markers) {
			m.Unload();
		}
	}
}
