/*
 * Exposes the last used configuration from the first settings record the repository returns, by
 * name as a string and by id as a Guid. With no record, the name is an empty string and the id is
 * Guid.Empty.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Application;
using System;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers
{
	public class LastConfigurationInfoProvider : IProvider<string>, IProvider<Guid>
	{
		private IGetRepositoryWithMaybe<AppSettings> _appSettingsRepository;

		public LastConfigurationInfoProvider(IGetRepositoryWithMaybe<AppSettings> appSettingsRepository)
		{
			_appSettingsRepository = appSettingsRepository;
		}

		public string Provide()
		{
			var appSettings = GetAppSettings();
			return appSettings == null ? "" : appSettings.LastUsedConfigurationName;
		}

		/// <summary>
		/// Implemented explicitly, so this Guid variant is reached only through an
		/// IProvider&lt;Guid&gt; reference; a plain Provide call gets the name.
		/// </summary>
		Guid IProvider<Guid>.Provide()
		{
			var appSettings = GetAppSettings();
			return appSettings == null ? Guid.Empty : appSettings.LastUsedConfiguration;
		}

		private AppSettings GetAppSettings()
		{
			return _appSettingsRepository.Get().FirstOrDefault();
		}
	}
}
