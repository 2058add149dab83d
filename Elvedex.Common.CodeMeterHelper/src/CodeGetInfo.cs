/*
 * Reads values from a CodeMeter entry: raw entry data chosen by type, the maintenance period end,
 * a user name and a box serial. Each query opens its own handle through CodeDostup.AccessOpen and
 * releases it with AccessClose, so no handle is shared between calls.
 */
using System;
using System.Text;
using CodeMeter;
using Elvedex.Common.CodeMeterHelper.Model;

namespace Elvedex.Common.CodeMeterHelper
{
    /// <summary>Чтение данных с ключа.</summary>
    public class CodeGetInfo
    {
        /// <summary>
        /// Values are compared with the low 16 bits of an entry's Ctrl in ReadData.
        /// </summary>
        public enum EnumWhatRead
        {
            UserData = 512,
            ProtectedData = 32,
            ExtendedProtectedData = 64,
            Text = 1024
        }

        /// <summary>
        /// Чтение данных с ключа по типу.
        /// </summary>
        /// <param name="key">Идентификаторы проекта.</param>
        /// <param name="whatRead">Тип данных.</param>
        /// <param name="typeExt">Тип данных.</param>
        /// <returns>Возвращет прочитенные данные в виде массива байт или исключение.</returns>
        public static byte[] ReadData(CodeFirmProduct key, EnumWhatRead whatRead, uint typeExt)
        {
            var cms = new Api();
            byte[] readData = null;
            var hCmEntry = CodeDostup.AccessOpen(key);

            CmEntryData[] cmEntryArrey = cms.CmGetInfo(hCmEntry, CmGetInfoOption.CM_GEI_GetEntryList) as CmEntryData[];

            if (cmEntryArrey.Length == 0)
            {
                throw new Exception(CodeStickError.Error("CmGetInfo (ReadData), EntryData"));
            }
            if (cmEntryArrey.Length != 0)
            {
                for (uint i = 0; i < cmEntryArrey.Length; ++i)
                {
                    // Ctrl packs the data type in its low 16 bits and the extended type in its
                    // high 16 bits; e.g. Ctrl 0x00FA0040 gives ci = 64 (ExtendedProtectedData) and
                    // cpp = 250. When several entries match, the last one is kept.
                    var ci = cmEntryArrey[i].Ctrl & 0xffff;
                    var cpp = cmEntryArrey[i].Ctrl >> 16;

                    if (ci == (uint)whatRead && cpp == typeExt)//Чтение данных
                        readData = cmEntryArrey[i].Data;
                }
            }
            CodeDostup.AccessClose(hCmEntry);

            if (readData == null)
            {
                // A missing ExtendedProtectedData entry of extended type 250 is not treated as an
                // error: a fixed UTF-8 message is returned in its place, and UserName then shows
                // it as the name.
                if (whatRead == EnumWhatRead.ExtendedProtectedData && typeExt == 250)
                    return Encoding.UTF8.GetBytes("Отсутствует имя пользователя.");
                throw new ApplicationException("Не удалось получить данные (" + whatRead + ":" + typeExt + ") с ключа.");
            }
            return readData;
        }

        /// <summary>
        /// Метод для получения даты окончания технической поддержки.
        /// </summary>
        /// <param name="key">Идентификаторы проекта.</param>
        /// <returns>Возвращает дату технической поддержки или исключение.</returns>
        public static DateTime MaintenancePeriodEnd(CodeFirmProduct key)
        {
            var cmEntryInfo = GetEntryInfo2(key);
            if (cmEntryInfo == null)
            {
                throw new ApplicationException(CodeStickError.Error("CmGetInfo. Ошибка получения MaintenancePeriod."));
            }
            // Zero seconds means no maintenance period end is stored on the entry.
            if (cmEntryInfo.MaintenancePeriodEnd.SecondsSince01_01_2000 == 0)
            {
                throw new ApplicationException("Не установлен MaintenancePeriod. \nОбратитесь в техподдержку.");
            }
            var cmTime = cmEntryInfo.MaintenancePeriodEnd;
            // Built field by field, so the resulting DateTime has unspecified Kind.
            return new DateTime((int)cmTime.Year, (int)cmTime.Month, (int)cmTime.Day, (int)cmTime.Hours, (int)cmTime.Minutes, (int)cmTime.Seconds);
        }

        /// <summary>
        /// Opens the entry, reads the CM_GEI_BoxNEntry2 info and releases the handle; returns null
        /// when the result is not a CmBoxEntry2, which the caller turns into an exception.
        /// </summary>
        private static CmBoxEntry2 GetEntryInfo2(CodeFirmProduct key)
        {
            var cms = new Api();
            var hCmEntry = CodeDostup.AccessOpen(key);
            var cmBoxEntry = cms.CmGetInfo(hCmEntry, CmGetInfoOption.CM_GEI_BoxNEntry2) as CmBoxEntry2;
            CodeDostup.AccessClose(hCmEntry);
            return cmBoxEntry;
        }

        /// <summary>Метод, получения имени пользователя.</summary>
        /// <param name="key">Идентификаторы проекта.</param>
        /// <returns>Возвращает Имя пользователя или ошибку.</returns>
        public static string UserName(CodeFirmProduct key)
        {
            var userName = ReadData(key, EnumWhatRead.ExtendedProtectedData, 250);
            if (userName == null)
            {
                throw new ApplicationException(CodeStickError.Error("CmGetInfo. Ошибка получения UserName."));
            }
            // Null characters inside the stored bytes are removed, so zero padding does not reach
            // the returned name.
            return Encoding.UTF8.GetString(userName, 0, userName.Length).Replace("\0", string.Empty);
        }

        /// <summary>Метод, получения серийного номера.</summary>
        /// <param name="key">Идентификаторы проекта.</param>
        /// <returns>Возвращает SerialNumber или ошибку.</returns>
        public static string SerialKey(CodeFirmProduct key)
        {
            var cms = new Api();
            var hCmEntry = CodeDostup.AccessOpen(key);
            var _cmBoxInfo = cms.CmGetInfo(hCmEntry, CmGetInfoOption.CM_GEI_BoxInfo) as CmBoxInfo;
            // The handle is released before the null check, so it is freed on failure too.
            CodeDostup.AccessClose(hCmEntry);
            if (_cmBoxInfo == null)
            {
                throw new ApplicationException(CodeStickError.Error("CmGetInfo. Ошибка получения SerialKey."));
            }

            // Formatted as mask-serial, e.g. mask 3 and serial 12345 give "3-12345", the same
            // format the model classes use.
            return string.Format("{0}-{1}", _cmBoxInfo.BoxMask, _cmBoxInfo.SerialNumber);
        }
    }
}
