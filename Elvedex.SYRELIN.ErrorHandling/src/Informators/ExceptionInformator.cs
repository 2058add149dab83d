/*
 * Turns an exception into a readable report. GetInfo writes the executable path, the current
 * directory and the assembly location of the method that threw. It then describes the exception
 * and each InnerException in turn through GetExceptionDescription, which adds assembly, class,
 * method, type, message and stack trace. Extra details follow for file-not-found, type-load and
 * Data contents. Lookups that can throw are wrapped, and their failures are written as indented
 * brace blocks by AppendInnerException rather than escaping, so a partly built report is still
 * returned. The exception is fixed at construction, and GetInfo can be called repeatedly.
 */
using Elvedex.SYRELIN.ErrorHandling.Informators;
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;

namespace Elvedex.SYRELIN.ErrorHandling.Informators
{
    public class ExceptionInformator : IInformator
    {
        private readonly Exception _exception;

        /// <summary>
        /// Stores the exception as given; a null is not rejected, and GetInfo then reports the
        /// failure of reading TargetSite as a brace block and leaves the chain section empty.
        /// </summary>
        public ExceptionInformator(Exception exception)
        {
            _exception = exception;
        }

        public string GetInfo()
        {
            Exception exception = _exception;
            var exceptionInfo = new StringBuilder();
            // Everything below is guarded, so a failure part-way keeps the lines already written
            // and appends that failure as a brace block.
            try
            {
                //путь к исполняемому файлу
                    exceptionInfo.Append("Полный путь к исполняемому файлу: ").AppendLine(Environment.GetCommandLineArgs()[0]);
                //текущую директорию
                    exceptionInfo.Append("Текущая директория: ").AppendLine(Environment.CurrentDirectory);
                
                //получим информацию о том, в какой сборке возникла ошибка
                MethodBase exBaseMethod = null;
                // TargetSite is read in its own try so that a failure there is reported after the
                // assembly line instead of abandoning the header.
                Exception methodException = null;
                try
                {
                    exBaseMethod = exception.TargetSite;
                }
                catch (Exception mEx)
                {
                    methodException = mEx;
                }

                    //путь к сборке, вызвавшей исключение
                    exceptionInfo.Append("Путь к сборке, в которой возникла ошибка: ");
                    // The header shows the file path of the outermost exception's declaring
                    // assembly, while each chain entry shows that assembly's full display name
                    // instead.
                    Type type = exBaseMethod?.DeclaringType;
                    if (type != null)
                    {
                        try
                        {
                            exceptionInfo.AppendLine(type.Assembly.Location);
                        }
                        catch (Exception aEx)
                        {
                            exceptionInfo.AppendLine("Не определено");
                            AppendInnerException("Исключение, возникшее при получении пути к сборке:", aEx, exceptionInfo);
                        }
                    }
                    else
                    {
                        exceptionInfo.AppendLine("Не определено");
                    }

                    if (methodException != null)
                    {
                        AppendInnerException("Исключение, возникшее при получении TargetSite:", methodException, exceptionInfo);
                    }
                exceptionInfo.AppendLine();
                exceptionInfo.AppendLine("Цепь возникших исключений:");
                exceptionInfo.AppendLine();
                // Goes from outermost to innermost through the InnerException link only, writing
                // one description per link followed by a blank line.
                for (Exception ex = exception; ex != null; ex = ex.InnerException)
                {
                    exceptionInfo.AppendLine(GetExceptionDescription(ex));
                    exceptionInfo.AppendLine();
                }
            }
            catch (Exception ex)
            {
                AppendInnerException("Исключение, возникшее при получении информации об исключении:", ex, exceptionInfo);
            }

            return exceptionInfo.ToString();
        }

        //добавляет в stringInfo информацию об исключении из параметра message и параметра ex
        public static void AppendInnerException(string message, Exception ex, StringBuilder stringInfo)
        {
            // Writes "{", then message and description each indented by four spaces, then "}".
            // Every Environment.NewLine inside them is followed by four spaces so continuation
            // lines keep the indent, e.g. message "a"+NewLine+"b" becomes "    a" and "    b".
            // HardwareInformator calls it too, so the layout is shared.
            stringInfo.AppendLine("{").Append("    ").AppendLine(message.Replace(Environment.NewLine, Environment.NewLine + "    ")).Append("    ").AppendLine(GetExceptionDescription(ex).Replace(Environment.NewLine, Environment.NewLine + "    ")).AppendLine("}");
        }

        /// <summary>
        /// Builds the block for one exception and recurses into
        /// ReflectionTypeLoadException.LoaderExceptions, so each loader failure gets a full nested
        /// block. TargetSite and the type lookup fall back to "Не определено" plus a brace block
        /// with the cause. An outer catch keeps whatever was already written if anything else
        /// throws.
        /// </summary>
        private static string GetExceptionDescription(Exception ex)
        {
            var exceptionInfo = new StringBuilder();
            try
            {
                MethodBase exBaseMethod = null;
                //  Пробуем получить MethodBase ExceptionMethod (Exception.TargetSite).
                Exception methodException = null;
                try
                {
                    exBaseMethod = ex.TargetSite;
                }
                catch (Exception mEx)
                {
                    methodException = mEx;
                }

                // Assembly and class depend on DeclaringType, while the method line depends only
                // on TargetSite, so a method can be printed while assembly and class read "Не
                // определено".
                Type type = exBaseMethod?.DeclaringType;
                if (type != null)
                {
                    //сборка, в которой произошла ошибка.
                    exceptionInfo.Append("Сборка метода: ").AppendLine(type.Assembly.FullName);

                    //класс, в котором живет метод, в котором произошла ошибка.
                    exceptionInfo.Append("Класс метода: ").AppendLine(type.ToString());
                }
                else
                {
                    exceptionInfo.Append("Сборка метода: ").AppendLine("Не определено");
                    exceptionInfo.Append("Класс метода: ").AppendLine("Не определено");
                }

                //метод, в котором произошла ошибка
                exceptionInfo.Append("Метод: ");
                if (exBaseMethod != null)
                {
                    exceptionInfo.AppendLine(exBaseMethod.ToString());
                }
                else
                {
                    exceptionInfo.AppendLine("Не определено");
                }

                if (methodException != null)
                {
                    AppendInnerException("Исключение, возникшее при получении TargetSite:", methodException, exceptionInfo);
                }

                //тип выброшенного исключения (SerializtionException)
                //посмотреть тип вложенного исключения, если тип текущего - ApplicationException
                string exType = null;
                // The type lookup is guarded separately; on failure the type line reads "Не
                // определено" and the cause follows as a brace block.
                Exception typeException = null;
                try
                {
                    exType = GetExceptionType(ex);
                }
                catch (Exception eEx)
                {
                    typeException = eEx;
                }

                exceptionInfo.Append("Тип исключения: ");
                if (exType != null)
                {
                    exceptionInfo.AppendLine(exType);
                }
                else
                {
                    exceptionInfo.AppendLine("Не определено");
                }

                if (typeException != null)
                {
                    AppendInnerException("Исключение, возникшее при получении GetExceptionType:", typeException, exceptionInfo);
                }

                //выводим сообщение об исключении (Could not load type '*************************')
                exceptionInfo.Append("Сообщение: ").AppendLine(ex.Message);

                exceptionInfo.AppendLine();

                //выводим стек вызова
                exceptionInfo.AppendLine("Стек вызова: ");
                exceptionInfo.AppendLine();
                // StackTrace is null for an exception that was never thrown, and AppendLine then
                // writes only an empty line.
                exceptionInfo.AppendLine(ex.StackTrace);

                //от FileNotFoundException получаем информацию о том, к какому файлу произошло обращение
                var notFoundException = ex as FileNotFoundException;
                if (notFoundException != null)
                {
                    exceptionInfo.AppendLine("Имя ненайденного файла: " + notFoundException.FileName);
                }

                //полученное от ReflectionTypeLoadException LoaderExceptions
                var typeLoadException = ex as ReflectionTypeLoadException;
                // Nothing is printed for an empty LoaderExceptions array; otherwise each element
                // gets a full recursive description.
                if (typeLoadException != null && typeLoadException.LoaderExceptions.Length > 0)
                {
                    exceptionInfo.AppendLine();
                    exceptionInfo.AppendLine("Ошибки при загрузке модулей:");
                    exceptionInfo.AppendLine();
                    foreach (Exception loaderException in typeLoadException.LoaderExceptions)
                    {
                        exceptionInfo.AppendLine(GetExceptionDescription(loaderException));
                        exceptionInfo.AppendLine();
                    }
                }

                //Данные в Exception.Data
                IDictionary exData = ex.Data;
                // Data pairs print as key = value using their string forms, with a null value
                // printing as nothing after the equals sign.
                if (exData.Count > 0)
                {
                    exceptionInfo.AppendLine();
                    exceptionInfo.AppendLine("Дополнительная информация об исключении:");
                    foreach (DictionaryEntry entry in exData)
                    {
                        exceptionInfo.AppendLine(entry.Key + " = " + entry.Value);
                    }
                }
            }
            catch (Exception exceptionEx)
            {
                AppendInnerException("Исключение, возникшее при получении описания исключения:", exceptionEx, exceptionInfo);
            }

            return exceptionInfo.ToString();
        }

        /// <summary>
        /// возвращает тип исключения
        /// </summary>
        private static string GetExceptionType(Exception ex)
        {
            // Если встреть исключение ApplicationException и есть вложенное исключение, то вывести его тип
            if (ex is ApplicationException && ex.InnerException != null )
            {
                // E.g. an ApplicationException wrapping an InvalidOperationException reports
                // "System.InvalidOperationException"; because the chain loop also describes the
                // inner exception, that type name appears in two blocks.
                return ex.InnerException.GetType().ToString();
            }
            else
            {
                // Every other case, including an ApplicationException without an inner exception,
                // reports the exception's own full type name.
                return ex.GetType().ToString();
            }
        }

    }
}
