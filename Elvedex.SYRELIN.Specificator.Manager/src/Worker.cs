/*
 * Runs a documentation plugin and checks its output. DoWork takes every setting from a
 * PluginArgument and picks the plugin through a dialog or, in silent mode, automatically. DoWork2
 * takes the plugin and most settings from the ReportConfiguration given to the constructor. Both
 * create a new plugin instance, copy the settings onto it and call CreateDocumentation, inside
 * ProgressReporter.Start when the plugin is marked Async. They then fold errors into one exception
 * and, for a new document, confirm the file exists under TargetPath.
 */
using System.Collections.Generic;
using Elvedex.Common;
using System;
using System.IO;
using System.Linq;
using Elvedex.Common.ReportServices;
using Elvedex.SYRELIN.Specificator.Manager;
using Elvedex.SYRELIN.WpfTools.ReportServices;
using Elvedex.Specificator.PluginBase;

namespace Elvedex.SYRELIN.Specificator.Manager
{
    /// <summary>
    /// Класс создания выходной документации
    /// </summary>
    public class Worker
    {
        /// <summary>
        /// Конфигурация
        /// </summary>
        public ReportConfiguration Config { get; set; }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="Worker"/>
        /// </summary>
        public Worker()
        {
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="Worker"/>
        /// </summary>
        /// <param name="config">Конфигурация</param>
        public Worker(ReportConfiguration config)
        {
            // DoWork2 reads Config.Plugin and its options from here, so it needs this constructor;
            // DoWork does not use Config.
            Config = config;
        }

        /// <summary>
        /// Начать формирование выходной документации
        /// </summary>
        /// <param name="silentMode">Тихий режим</param>
        /// <param name="argument">Параметры</param>
        /// <param name="resultFileName">Имя выходного файла (без пути)</param>
        /// <returns>True - создание файла прошло успешно</returns>
        /// <exception cref="Exception">
        /// Не указан плагин формирования выходной документации..
        /// or
        /// Не найдены доступные шаблоны для формирования выходной документации.
        /// </exception>
        public bool DoWork(bool silentMode, PluginArgument argument, out string resultFileName)
        {
            resultFileName = string.Empty;

            if (!silentMode)
            {
                var configureWindow = new ConfigureWindow { DataContext = argument };
                // ShowDialog yields bool?; the negation keeps null, and ?? true turns that into a
                // cancel, so only an explicit true result continues.
                if (!configureWindow.ShowDialog() ?? true)
                {
                    return false; // User cancelled creation
                }
            }
            else
            {
                // Silent - Если режим тихий, то проверяем выбран ли формат. Если не выбран - выкидываем exception.
                PluginInfo selectedPlugin = argument.NewDocument
                    ? argument.Plugins.FirstOrDefault(p => p.IsEnabled)
                    : argument.Plugins.FirstOrDefault();
                // selectedPlugin is null when Plugins is empty or, for a new document, when no
                // plugin is enabled.
                if (selectedPlugin == null)
                {
                    throw new Exception("Не найдены доступные шаблоны для формирования выходной документации.");
                }
                argument.PluginType = selectedPlugin;
            }
            // The dialog path assigns nothing to PluginType here, so it must already be set on
            // argument when the dialog closes, otherwise this throws.
            if (argument.PluginType == null)
            {
                throw new Exception("Не указан плагин формирования выходной документации.");
            }

            var exceptions = new List<Exception>();
            if (argument.PluginType.Async)
            {
                // A missing reporter is replaced, so the asynchronous path always has one to run
                // under.
                argument.ProgressReporter = argument.ProgressReporter ?? new ProgressReporter();
                // The outcome is read from the reporter once Start returns. Cancel is checked
                // first, then collected errors, then Result, which holds the file name as object
                // and is cast back to string.
                argument.ProgressReporter.Start((reporter, info) =>
                {
                    argument.ProgressReporter.Result = DoWork(argument, info);                            
                });
                if (argument.ProgressReporter.IsCancel)
                {
                    // Cancel returns false without the output-file check or an exception.
                    return false;
                }

                if (argument.ProgressReporter.HasErrors)
                {
                    exceptions.AddRange(argument.ProgressReporter.Errors);
                }
                if (argument.ProgressReporter.Result != null)
                {
                    resultFileName = (string)argument.ProgressReporter.Result;
                }
            }
            else
            {
                try
                {
                    resultFileName = DoWork(argument, null);
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            if (exceptions.Any())
            {
                // All messages are joined one per line, and the first exception becomes the inner
                // one. For example, failures "A" and "B" give the message "A", newline, "B".
                throw new Exception(string.Join(Environment.NewLine, exceptions.Select(exception => exception.Message).ToArray()), exceptions.First());
            }

            // The file name is taken relative to TargetPath. A null name skips the check, and the
            // check is made only for new documents.
            if (argument.NewDocument && resultFileName != null && !File.Exists(Path.Combine(argument.TargetPath, resultFileName)))
            {
                throw new ApplicationException("Выходной файл не был создан");   
            }
            
            return true;
        }

        private string DoWork(PluginArgument argument, IReportInfo info)
        {
            // A fresh instance per run, created through the type's parameterless constructor and
            // cast to PluginBase, so no plugin state carries over between runs.
            var plugin = (PluginBase)Activator.CreateInstance(argument.PluginType.Type);
            plugin.NewDocument = argument.NewDocument;
            plugin.TargetPath = argument.TargetPath;
            plugin.TargetFileName = argument.TargetFileTitle;
            plugin.ShowWhenDone = argument.ShowWhenDone;
            plugin.ShowWhileProgress = argument.ShowWhileProgress;
            plugin.SetTableEvents(argument.TableEvents);
            plugin.IsNeedParse = argument.IsNeedParse;
            plugin.IsNeedMerging = argument.IsNeedMerging;

            // Called after every setting has been copied; info is null on the synchronous path.
            plugin.CreateDocumentation(argument.TemplateFilePath, argument.OutputDictionary, info);
            return plugin.ResultFileName;
        }


        /// <summary>
        /// Начать формирование выходной документации
        /// </summary>
        /// <param name="argument">Параметры формирования выходной документации</param>
        /// <returns>Имя выходного файла (без пути)</returns>
        public string DoWork2(PluginArgument argument)
        {
            var result = string.Empty;

            // Config.Plugin comes from ReportManager's preselection or the configuration dialog;
            // null here means neither supplied one.
            if (Config.Plugin == null)
            {
                throw new Exception("Не указан плагин формирования выходной документации.");
            }

            var exceptions = new List<Exception>();
            if (Config.Plugin.Async)
            {
                // Unlike DoWork, the caller's reporter is used as given, with no replacement when
                // it is absent.
                var progressReporter = argument.ProgressReporter;
                progressReporter.Start((reporter, info) =>
                {
                    progressReporter.Result = DoWork2(argument, info);
                });

                if (progressReporter.IsCancel)
                {
                    // Cancel returns null rather than the empty string that result starts with.
                    return null;
                }

                if (progressReporter.HasErrors)
                {
                    exceptions.AddRange(progressReporter.Errors);
                }
                if (progressReporter.Result != null)
                {
                    result = (string)progressReporter.Result;
                }
            }
            else
            {
                try
                {
                    result = DoWork2(argument, null);
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            if (exceptions.Any())
            {
                throw new Exception(string.Join(Environment.NewLine, exceptions.Select(exception => exception.Message).ToArray()), exceptions.First());
            }

            // Same output check as DoWork, but NewDocument comes from Config rather than from the
            // argument.
            if (Config.NewDocument && result != null && !File.Exists(Path.Combine(argument.TargetPath, result)))
            {
                throw new ApplicationException("Выходной файл не был создан");
            }

            return result;
        }


        private string DoWork2(PluginArgument argument, IReportInfo info)
        {
            // Every option except the target, template and data comes from Config, so the
            // argument's other fields are ignored here.
            var plugin = (PluginBase)Activator.CreateInstance(Config.Plugin.Type);
            plugin.NewDocument = Config.NewDocument;
            plugin.TargetPath = argument.TargetPath;
            plugin.TargetFileName = argument.TargetFileTitle;
            plugin.ShowWhenDone = Config.ShowWhenDone;
            plugin.ShowWhileProgress = Config.ShowWhileProgress;
            plugin.SetTableEvents(Config.TableEvents);
            plugin.IsNeedParse = Config.IsNeedParse;
            plugin.IsNeedMerging = Config.IsNeedMerging;

            plugin.CreateDocumentation(argument.TemplateFilePath, argument.OutputDictionary, info);
            return plugin.ResultFileName;
        }
    }
}
