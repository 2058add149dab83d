/*
 * Holds application-wide settings: per-instance currency settings, plus static schedule defaults
 * and valid date bounds that every instance shares. The static constructor sets the bounds and the
 * exception schedule. DefaultPlanShedule stays null until something assigns it.
 */
using System;
using Elvedex.SYRELIN.Data.Models.Shedule;

namespace Elvedex.SYRELIN.Data.Settings
{
	[Serializable]
	public partial class GlobalSettings
	{
		static GlobalSettings()
		{
			// 1899-12-30 is day zero of the OLE Automation date scale.
			MinValidDate = new DateTime(1899, 12, 30); // DateTime.MinValue doesn't work with Ole Date
			MaxValidDate = new DateTime(9999, 12, 30);
			CompanyExceptionSchedule = new ExceptionSchedule();
		}

		public GlobalSettings()
		{
			CurrencySettins = new CurrencySettins();
		}

		public CurrencySettins CurrencySettins { get; set; }
		public static ExceptionSchedule CompanyExceptionSchedule { get; set; }

        public static PlanShedule DefaultPlanShedule {get; set;}

		public static DateTime MinValidDate { get; private set; }

		public static DateTime MaxValidDate { get; private set; }
	}
}
