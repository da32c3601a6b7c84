/// <summary>
/// Subclasses ScribbleTool without adding or overriding any member.
/// </summary>
public class MakeupTool : ScribbleTool { }
