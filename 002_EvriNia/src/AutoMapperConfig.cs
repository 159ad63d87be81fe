/*
 * Builds the static AutoMapper configuration: user records map one way to machine list items,
 * while account and bike edit view models map both ways to their records.
 */
using AutoMapper;
using AutoMapper.Configuration;
using alroVel.User;
using alroVel.User.Bike;
using EvriNia.Login;
using EvriNia.Settings;
using EvriNia.Settings.Bike;

namespace EvriNia
{
    static class AutoMapperConfig
    {
        internal static void Configure()
        {
            MapperConfigurationExpression expr = new MapperConfigurationExpression();

            expr.CreateMap<dravivioUser, UsersOnMachineItem>();

            expr.CreateMap<UserAccountViewModel, dravivioUser>().ReverseMap();
            expr.CreateMap<dravivioBike, BikeEditViewModel>().ReverseMap();
        
            // Mapper.Initialize sets the static mapper, so Configure must run before any
            // Mapper.Map call.
            Mapper.Initialize(expr);
        }

    }
}
