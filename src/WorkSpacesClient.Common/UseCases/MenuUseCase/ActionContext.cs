namespace WorkSpacesClient.Common.UseCases.MenuUseCase
{
    /// <summary>What a clicked menu item asks for: the action's name and the object that handles it.</summary>
    public class ActionContext
    {
        public string ActionName { get; set; }
        public object ActionHandler { get; set; }
    }
}
