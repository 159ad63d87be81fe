/*
 * Registers AutoMapper maps between user and bike models and their view models, then initializes
 * the static Mapper with them. ConfigureAsync does the same work on the thread pool; it must be
 * done before any Mapper.Map call.
 */
using AutoMapper;
using AutoMapper.Configuration;
using alroVel.User;
using alroVel.User.Bike;
using System.Threading.Tasks;
using EvriNia.Login;
using EvriNia.Settings;
using EvriNia.Settings.Bike;

namespace EvriNia.Container
{
    internal static class AutoMapperConfig
    {
        internal static Task ConfigureAsync()
        {
            return Task.Run(new System.Action(Configure));
        }

        internal static void Configure()
        {
            var configuration = new MapperConfigurationExpression();
            // One direction only; the two maps below use ReverseMap and work both ways.
            configuration.CreateMap<dravivioUser,UsersOnMachineItem>();

            configuration.CreateMap<UserAccountViewModel, dravivioUser>().ReverseMap();

            configuration.CreateMap<dravivioBike, BikeEditViewModel>().ReverseMap();

            AutoMapper.Mapper.Initialize(configuration);
        }
    }
}
