/*
 * Holds a video zone id and its zone type, both set by the constructor.
 */
using System;
using UnityEngine;

public class ADCVideoZone {
    public ADCVideoZoneType zoneType;
	public string zoneId = String.Empty;

	public ADCVideoZone (string newZoneId, ADCVideoZoneType newVideoZoneType) {
		zoneId = newZoneId;
        zoneType = newVideoZoneType;
	}
}
