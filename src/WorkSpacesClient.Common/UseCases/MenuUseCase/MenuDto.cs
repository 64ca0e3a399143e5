namespace WorkSpacesClient.Common.UseCases.MenuUseCase
{
    /// <summary>One menu entry (a top menu, an item or a separator) with its children.</summary>
    public class MenuDto
    {
        public int Order { get; set; }
        public string Text { get; set; }
        public string TextId { get; set; }
        public string Icon { get; set; }
        public string ActionName { get; set; }
        public MenuIdentifier MenuId { get; set; }
        public bool IsRightAligned { get; set; }
        public bool IsSeparator { get; set; }
        public EnhancedBool Visible { get; set; }
        public EnhancedBool Enabled { get; set; }
        public object ActionHandler { get; set; }
        public List<MenuDto> MenuItems { get; set; } = new List<MenuDto>();
    }
}
