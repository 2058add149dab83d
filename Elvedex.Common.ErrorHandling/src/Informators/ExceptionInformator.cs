/*
 * Builds a plain-text report for one exception. The report holds the executable path, the current
 * directory and the assembly file of the method that threw, followed by the exception chain from
 * outermost to innermost. GetExceptionDescription formats each exception in that chain and calls
 * itself for loader errors. Reading TargetSite, reading Assembly.Location, finding the type, or
 * building the whole description can throw, and each such call has its own guard. A failure does
 * not escape: it is written through AppendInnerException as an indented block in braces, and any
 * text built so far is returned.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;

namespace Elvedex.Common.ErrorHandling.Informators
{
    /// <summary> 
    /// Информация об исключении 
    /// </summary> 
    public class ExceptionInformator : IInformator
    {
        /// <summary>
        /// The constructor does not check for null. With a null exception, reading TargetSite
        /// throws a NullReferenceException, which is caught and shown as a nested block, and the
        /// chain section stays empty.
        /// </summary>
        private readonly Exception _exception;

        public ExceptionInformator(Exception exception)
        {
            _exception = exception;
        }

        /// <summary> 
        /// Возвращает информацию об исключении 
        /// </summary> 
        public string GetInfo()
        {
            Exception ex = _exception;
            var sb = new StringBuilder();
            try
            {
                sb.Append("Полный путь к исполняемому файлу: ").AppendLine(Environment.GetCommandLineArgs()[0]);
                sb.Append("Текущая директория: ").AppendLine(Environment.CurrentDirectory);

                MethodBase methodBase = null;
                Exception targetSiteEx = null;
                try
                {
                    // TargetSite is read in its own guard so that a failure only leaves the method
                    // unknown. The error is kept and reported after the assembly path line, not
                    // here.
                    methodBase = ex.TargetSite;
                }
                catch (Exception targetSiteException)
                {
                    targetSiteEx = targetSiteException;
                }
                sb.Append("Путь к сборке, в которой возникла ошибка: ");
                // The assembly path is shown only when both the method and its declaring type are
                // known; otherwise the line ends with "Не определено".
                Type type = methodBase != null ? methodBase.DeclaringType : null;
                if (type != null)
                {
                    try
                    {
                        // Location can throw, for example for dynamic assemblies. The nested guard
                        // keeps that failure local to this one line of the report.
                        sb.AppendLine(type.Assembly.Location);
                    }
                    catch (Exception locationException)
                    {
                        sb.AppendLine("Не определено");
                        AppendInnerException("Исключение, возникшее при получении пути к сборке:",
                            locationException, sb);
                    }
                }
                else
                {
                    sb.AppendLine("Не определено");
                }

                if (targetSiteEx != null)
                    AppendInnerException("Исключение, возникшее при получении TargetSite:",
                        targetSiteEx, sb);

                sb.AppendLine();
                sb.AppendLine("Цепь возникших исключений:");
                sb.AppendLine();

                // Follows InnerException from the outermost exception down to the innermost, with
                // a blank line after each. A three-level wrap therefore prints three descriptions,
                // outermost first.
                while (ex != null)
                {
                    sb.AppendLine(GetExceptionDescription(ex));
                    sb.AppendLine();
                    ex = ex.InnerException;
                }
            }
            catch (Exception exception)
            {
                // Catches any failure in the steps above. The partial report is kept and the error
                // is appended below it, so the caller still receives text.
                AppendInnerException("Исключение, возникшее при получении информации об исключении:",
                                       exception, sb);
            }
            return sb.ToString();
        }

        /// <summary> 
        /// Добавляет в строку информацию о вложенном исключении 
        /// </summary> 
        private static void AppendInnerException(string message,
                                                 Exception ex,
                                                 StringBuilder stringInfo)
        {
            // Indents every line of the message and of the description by four spaces, not just
            // the first. Each newline is replaced by a newline followed by four spaces, so
            // "A\r\nB" becomes "    A\r\n    B". Blocks nested inside a description therefore move
            // further right at each level.
            stringInfo
                .AppendLine("{")
                .Append("    ")
                .AppendLine(message.Replace(Environment.NewLine, Environment.NewLine + "    "))
                .Append("    ")
                .AppendLine(GetExceptionDescription(ex).Replace(Environment.NewLine, Environment.NewLine + "    "))
                .AppendLine("}");
        }

        /// <summary> 
        /// Возвращает описание ислючения 
        /// </summary> 
        private static string GetExceptionDescription(Exception ex)
        {
            // Per-exception section: method assembly, class and method; exception type; message;
            // stack trace; then extras for file-not-found and type-load errors and any entries in
            // Data.
            var stringInfo = new StringBuilder();
            try
            {
                MethodBase methodBase = null;
                Exception targetSiteEx = null;
                try
                {
                    methodBase = ex.TargetSite;
                }
                catch (Exception targetSiteException)
                {
                    targetSiteEx = targetSiteException;
                }
                Type type = methodBase != null ? methodBase.DeclaringType : null;
                if (type != null)
                {
                    stringInfo.Append("Сборка метода: ").AppendLine(type.Assembly.FullName);
                    stringInfo.Append("Класс метода: ").AppendLine(type.ToString());
                }
                else
                {
                    stringInfo.Append("Сборка метода: ").AppendLine("Не определено");
                    stringInfo.Append("Класс метода: ").AppendLine("Не определено");
                }
                stringInfo.Append("Метод: ");
                if (methodBase != null)
                {
                    stringInfo.AppendLine(methodBase.ToString());
                }
                else
                {
                    stringInfo.AppendLine("Не определено");
                }

                if (targetSiteEx != null)
                    AppendInnerException("Исключение, возникшее при получении TargetSite:",
                        targetSiteEx, stringInfo);

                string exceptionType = null;
                Exception getExceptionTypeEx = null;
                try
                {
                    // GetExceptionType is guarded in the same way as TargetSite, so a failure
                    // there prints "Не определено" and a nested block instead of stopping the
                    // description.
                    exceptionType = GetExceptionType(ex);
                }
                catch (Exception exceptionTypeException)
                {
                    getExceptionTypeEx = exceptionTypeException;
                }
                stringInfo.Append("Тип исключения: ");
                if (exceptionType != null)
                {
                    stringInfo.AppendLine(exceptionType);
                }
                else
                {
                    stringInfo.AppendLine("Не определено");
                }
                if (getExceptionTypeEx != null)
                    AppendInnerException("Исключение, возникшее при получении GetExceptionType:",
                        getExceptionTypeEx, stringInfo);

                stringInfo.Append("Сообщение: ").AppendLine(ex.Message);
                stringInfo.AppendLine();
                stringInfo.AppendLine("Стек вызова: ");
                stringInfo.AppendLine();
                // StackTrace is null for an exception that was never thrown; AppendLine then adds
                // only an empty line.
                stringInfo.AppendLine(ex.StackTrace);

                var exception = ex as FileNotFoundException;
                if (exception != null)
                {
                    stringInfo.AppendLine("Имя ненайденного файла: " + exception.FileName);
                }

                var typeLoadException = ex as ReflectionTypeLoadException;
                if (typeLoadException != null)
                {
                    if (typeLoadException.LoaderExceptions.Length > 0)
                    {
                        stringInfo.AppendLine();
                        stringInfo.AppendLine("Ошибки при загрузке модулей:");
                        stringInfo.AppendLine();

                        // Each loader error is described recursively with this same method, so its
                        // own failures are also nested rather than thrown.
                        foreach (var exModule in typeLoadException.LoaderExceptions)
                        {
                            stringInfo.AppendLine(GetExceptionDescription(exModule));
                            stringInfo.AppendLine();
                        }
                    }
                }
                // Prints every key/value pair from Data as "key = value", using the ToString of
                // each object.
                IDictionary addInfo = ex.Data;
                if (addInfo.Count > 0)
                {
                    stringInfo.AppendLine();
                    stringInfo.AppendLine("Дополнительная информация об исключении:");
                    foreach (DictionaryEntry entry in addInfo)
                    {
                        stringInfo.AppendLine(entry.Key + " = " + entry.Value);
                    }
                }
            }
            catch (Exception exception)
            {
                // A failure here only ends this exception's section. The chain loop in GetInfo
                // then moves on to the next inner exception.
                AppendInnerException("Исключение, возникшее при получении описания исключения:",
                                       exception, stringInfo);
            }
            return stringInfo.ToString();
        }

        /// <summary>
        /// An ApplicationException that wraps another exception is reported under the inner
        /// exception's type. For example, an ApplicationException around an IOException prints
        /// System.IO.IOException. The chain loop still describes the inner exception separately.
        /// </summary>
        private static string GetExceptionType(Exception ex)
        {
            if (ex is ApplicationException && ex.InnerException != null)
            {
                return ex.InnerException.GetType().ToString();
            }
            return ex.GetType().ToString();
        }
    }
}
