// Stands in for the WSP SDK binding's keyboard helpers.
namespace WorkSpacesClient.Binding.Windows.Highlander.Adapters
{
    public static class HighlanderHelpers
    {
        private const int RepeatCount = 1;
        private const int ScanCodeShift = 16;
        private const int ExtendedKeyFlag = 1 << 24;

        /// <summary>
        /// Builds the lParam of a Windows WM_KEYDOWN message (repeat count, scan code, extended-key flag),
        /// the form in which the WSP host takes scan codes.
        /// </summary>
        public static int ConstructWindowsKeyDownStructToSendScanCodes(uint scanCode, bool isExtended)
        {
            var lParam = RepeatCount | (int)((scanCode & 0xFF) << ScanCodeShift);
            return isExtended ? lParam | ExtendedKeyFlag : lParam;
        }
    }
}
