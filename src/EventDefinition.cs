/*
 * Plain data record linking an event to its type id, a pod id and string-keyed rewards.
 */
using System.Collections.Generic;

public class EventDefinition
{
    public string EventTypeId;
    public string PodId;
    public Dictionary<string, string> Rewards;
}
