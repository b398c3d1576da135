using System;

/// <summary>
/// The geo-IP service's answer for one address, read with JsonUtility.
/// </summary>
[Serializable]
public class GeoData {
    public string country_name;
    public string region_name;
    public string time_zone;
}
