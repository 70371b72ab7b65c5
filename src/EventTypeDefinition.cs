/// <summary>
/// Plain data record of the text, structure, character, model and mission strings that describe one
/// kind of event.
/// </summary>
public class EventTypeDefinition
{
    public string StructureId;
    public string DefaultCharacter;
    public string Title;
    public string Description;
    public string ShortDescription;
    public string EventInformationCharacter;
    public string StructureModel;
    public string EventMission;
}
