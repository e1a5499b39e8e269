/*
 * Needs no SDK and connects no events: initialization always succeeds, caching reports cached at
 * once, and playing raises playing, success and dismissed in that order on one dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestAdNetwork : VeltaliaBaseAdNetwork
{
    protected override void DoCache(string type, Dictionary<string, object> extra)
    {
        Event_AdCaching(extra);
        Event_AdCached(extra);
    }

    protected override void DoPlay(string type, Dictionary<string, object> extra)
    {
        Event_AdPlaying(extra);
        Event_AdSuccess(extra);
        Event_AdDismissed(extra);
    }

    protected override void ConnectEvents()
    {

    }

    protected override void DisconnectEvents()
    {
    }

    protected override bool Initialize(List<string> campaigns)
    {
        return true;
    }
}
