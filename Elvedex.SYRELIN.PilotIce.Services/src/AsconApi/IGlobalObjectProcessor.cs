using System.Threading.Tasks;

namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi
{
	/// <summary>
	/// Данный обработчик создает глобальные контейнеры в ПИЛОТ-PLM для всех объектов
	/// </summary>
	public interface IGlobalObjectProcessor
	{
		/// <summary>
		/// When createNew is false, containers that already exist are expected to be reused rather
		/// than duplicated.
		/// </summary>
		Task InitContainersAsync(bool createNew = false);
	}
}
