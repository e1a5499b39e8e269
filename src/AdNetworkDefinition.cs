/*
 * Holds one ad network's settings as plain public fields: whether it is active, its priority, its
 * hourly and daily caps, the ad types and platforms it serves, and free-form arguments.
 */
using System.Collections.Generic;

public class AdNetworkDefinition {
    public string name;
    public string id;
    public bool active;

    public bool canCacheFromPlay;
    public int priority;
    public int maxPerHour;
    public int maxPerDay;

    public bool manualInit;

    public System.Collections.Generic.Dictionary<string, object> arguments = new System.Collections.Generic.Dictionary<string, object>();

    public List<string> validAdTypes;
    public List<string> platforms;

    public List<string> extraMatch_Required = new List<string>();
    public List<string> extraMatch_Passive = new List<string>();
}
