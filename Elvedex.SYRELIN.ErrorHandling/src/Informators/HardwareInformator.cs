using Microsoft.VisualBasic.Devices;
using System;
using System.Diagnostics;
using System.Text;

namespace Elvedex.SYRELIN.ErrorHandling.Informators
{
    /// <summary>
    /// Reports machine CPU and memory load and the current process's CPU times and memory sizes.
    /// </summary>
    public class HardwareInformator : IInformator
    {
        public string GetInfo()
        {
            StringBuilder stringInfo = new StringBuilder();
            try
            {
                stringInfo = GetHardwareParameteres();
            }
            catch (Exception ex)
            {
                // If collection throws, only the failure block is written. Any partial values are
                // lost, because the builder is replaced only on success.
                ExceptionInformator.AppendInnerException("Не удалось получить информацию о производительности системы", ex, stringInfo);
            }
            return stringInfo.ToString();
        }

        /// <summary>
        /// Инициализирует параметр "загрузка процессора", в виде double число
        /// </summary>
        private static double InitializeCpuTimePercent()
        {
            // Используется для вывода текущей загрузки процессора
            var cpuTimeCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total", true);
            // The first NextValue of a newly created counter has no earlier sample to compare
            // with, so it is taken only as a baseline and a second sample is read after a pause.
            cpuTimeCounter.NextValue();
            System.Threading.Thread.Sleep(1000);
            double cpuTimePercent = cpuTimeCounter.NextValue();
            return cpuTimePercent;
        }

        /// <summary>
        /// Инициализирует параметр "объем оперативной памяти", в виде uint64 число
        /// </summary>
        private static ulong InitializeRamTotal()
        {
            var computerInfo = new ComputerInfo();
            ulong ramTotal = computerInfo.TotalPhysicalMemory;
            return ramTotal;
        }

        /// <summary>
        /// Инициализирует параметр "доступно оперативной памяти", в виде double число
        /// </summary>
        private static double InitializeRamAvailable()
        {
            // Используется для вывода количества доступной памяти в байтах
            var availableBytesCounter = new PerformanceCounter("Memory", "Available Bytes", true);
            double ramAvailable = Convert.ToDouble(availableBytesCounter.NextValue());
            return ramAvailable;
        }

        /// <summary>
        /// Преобразует double число в человека читаемый вид, будь то число до триллионных значений
        /// </summary>
        /// <param name="value"> число, размерностью в байтах </param>
        /// <returns>Человека читаемый вид размерности</returns>
        private static string DoubleToFileSize(double value)
        {
            string[] suffixes = { "B", "KB", "MB", "GB", "TB" };
            double size = value;
            int suffixIndex = 0;
            while (size >= 1024d && ++suffixIndex < suffixes.Length) size /= 1024d;
            return string.Format("{0:0.##} {1}", size, suffixes[suffixIndex]);
        }

        /// <summary>
        /// Выводит информацию о установленном процессе: приоритет, объем памяти,
        /// рабочий набор, страничная память, нагрузка процессора, нагрузка на оперативку.
        /// </summary>
        private static StringBuilder GetHardwareParameteres()
        {
            var hardwareInfo = new StringBuilder();
            // Вывод информации процесса
            var currentProcess = Process.GetCurrentProcess();
            double cpuTimePercent = InitializeCpuTimePercent();
            ulong ramTotal = InitializeRamTotal();
            double ramAvailable = InitializeRamAvailable();
            hardwareInfo.AppendLine("Производительность персонального компьютера:");
            hardwareInfo.AppendLine("");
            hardwareInfo.AppendLine("Загрузка процессора: " + cpuTimePercent + "%");
            hardwareInfo.AppendLine("Объем оперативной памяти: " + DoubleToFileSize(ramTotal));
            hardwareInfo.AppendLine("Доступно оперативной памяти: " + DoubleToFileSize(ramAvailable));

            hardwareInfo.AppendLine("");
            hardwareInfo.AppendLine("Использование процессора приложением:");
            hardwareInfo.AppendLine("Приоритет: " + currentProcess.BasePriority);
            // PriorityClass can throw for processes without access rights. The outer catch then
            // reports the failure.
            hardwareInfo.AppendLine("Класс приоритета: " + currentProcess.PriorityClass);
            hardwareInfo.AppendLine("Время работы в обычном режиме: " + currentProcess.UserProcessorTime);
            hardwareInfo.AppendLine("Время работы в привилегированном режиме: " + currentProcess.PrivilegedProcessorTime);
            hardwareInfo.AppendLine("Общее время работы: " + currentProcess.TotalProcessorTime);

            hardwareInfo.AppendLine("");
            hardwareInfo.AppendLine("Использование оперативной памяти приложением:");
            hardwareInfo.AppendLine("Минимальное рабочее множество: " + DoubleToFileSize(currentProcess.MinWorkingSet.ToInt64()));
            hardwareInfo.AppendLine("Максимальное рабочее множество: " + DoubleToFileSize(currentProcess.MaxWorkingSet.ToInt64()));
            hardwareInfo.AppendLine("Рабочее множество: " + DoubleToFileSize(currentProcess.WorkingSet64));
            hardwareInfo.AppendLine("Размер невыгружаемой памяти: " + DoubleToFileSize(currentProcess.NonpagedSystemMemorySize64));
            hardwareInfo.AppendLine("Размер страничной памяти: " + DoubleToFileSize(currentProcess.PagedMemorySize64));
            hardwareInfo.AppendLine("Размер системной страничной памяти: " + DoubleToFileSize(currentProcess.PagedSystemMemorySize64));
            hardwareInfo.AppendLine("Размер виртуальной памяти: " + DoubleToFileSize(currentProcess.VirtualMemorySize64));
            hardwareInfo.AppendLine("Пиковый размер страничной памяти: " + DoubleToFileSize(currentProcess.PeakPagedMemorySize64));
            hardwareInfo.AppendLine("Пиковый размер виртуальной памяти: " + DoubleToFileSize(currentProcess.PeakVirtualMemorySize64));
            hardwareInfo.AppendLine("Пиковое значение рабочего множества: " + DoubleToFileSize(currentProcess.PeakWorkingSet64));
            hardwareInfo.AppendLine("");

            return hardwareInfo;
        }
    }
}
