/*
 * Turns the CodeMeter Api's last error into an exception message, so it has to be called right
 * after the failing Api call.
 */
using CodeMeter;

namespace Elvedex.Common.CodeMeterHelper
{
    public class CodeStickError
    {
        public static string Error(string line)
        {
            var cms = new Api();
            var error = string.Empty;
            var CodeError = (int)cms.CmGetLastErrorCode();
            // With error code zero the caller's text is returned unchanged; otherwise it is
            // wrapped with the code and the English error text.
            if (CodeError != 0)
            {
                var ErrorText = cms.CmGetLastErrorText(CmGetLastErrorTextOption.CM_GLET_English);
                error = "Ошибка: " + line + "\nКод ошибки: " + CodeError + "\nТекст ошибки: " + ErrorText;
            }
            else
            {
                error = line;
            }
            return error;
        }
    }
}
