using System.DirectoryServices.ActiveDirectory;

namespace Elvedex.SYRELIN.Application.Helpers
{
	/// <summary>
	/// Класс для работы с доменными именами.
	/// </summary>
	internal static class DomainHelper
	{
		/// <summary>
		/// Возвращает значение, определяющее, подключена ли текущая машина к домену Active Directory.
		/// </summary>
		internal static bool IsActiveDirectoryConnected()
		{
			// Any failure to find the current domain gives an empty name, so the result is false
			// rather than an exception.
			var domainName = GetCurrentUserDomainName();
			if (string.IsNullOrEmpty(domainName))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Возвращает доменное имя текущего пользователя.
		/// </summary>
		private static string GetCurrentUserDomainName()
		{
			try
			{
				// Throws when the machine or user is not in a domain; only the two Active
				// Directory exceptions below are caught.
				var domain = Domain.GetCurrentDomain();
				return domain.Name;
			}
			catch (ActiveDirectoryOperationException)
			{
				return string.Empty;
			}
			catch (ActiveDirectoryObjectNotFoundException)
			{
				return string.Empty;
			}
		}
	}
}
