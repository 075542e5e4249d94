namespace PelneRix
{
    /// <summary>
    /// Options of a GenericList: which rows and buttons are shown and the texts they carry.
    /// Everything not set stays hidden, except the current database label.
    /// </summary>
    public class GenericListSetup
    {
        public bool ShowCurrentDb { get; set; } = true;
        public bool ShowAddItem { get; set; } = false;
        public string AddItemLabel { get; set; } = "Add:";
        /// <summary>
        /// The add field is then filled only by the folder picker.
        /// </summary>
        public bool ShowFileBrowse { get; set; } = false;
        public bool ShowRemoveButton { get; set; } = false;
        public string RemoveButtonLabel { get; set; } = "Remove Selected";
        public bool ShowConfirmButton { get; set; } = false;
        public string ConfirmButtonLabel { get; set; } = "Confirm";
        /// <summary>
        /// With false, checking a row unchecks every other row.
        /// </summary>
        public bool MultiSelect { get; set; } = false;
    }
}
