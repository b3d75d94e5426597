/*
 * Registers a factory with the default SimpleIoc container that creates IconsService for
 * IIconsService.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Velvotro.Core.Interfaces;

namespace Velvotro.Services
{
    public sealed class DataModule : IConfigurable
    {
        public void Configure()
        {
            SimpleIoc.Default.Register<IIconsService>(() => new IconsService());
        }
    }
}
