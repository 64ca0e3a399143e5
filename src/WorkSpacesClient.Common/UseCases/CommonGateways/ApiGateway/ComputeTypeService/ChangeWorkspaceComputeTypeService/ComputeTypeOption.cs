/*
 * Pairs a compute type with the text and selection state a dialog shows for it.
 */
namespace WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.ComputeTypeService.ChangeWorkspaceComputeTypeService
{
    /// <summary>A compute type the workspace can change to, as the change-compute-type dialog lists it.</summary>
    public class ComputeTypeOption
    {
        /// <summary>
        /// The raw compute type stays private and is reachable only through ToString, separate from
        /// the display text.
        /// </summary>
        private readonly string _computeType;

        public ComputeTypeOption(string computeType, string display, string description, bool isSelected)
        {
            _computeType = computeType;
            Display = display;
            Description = description;
            IsSelected = isSelected;
        }

        public string Display { get; }
        public string Description { get; }
        public bool IsSelected { get; }

        /// <summary>
        /// Returns the raw type, not Display, so formatting the option as a string yields the
        /// compute type value.
        /// </summary>
        public override string ToString()
        {
            return _computeType;
        }
    }
}
