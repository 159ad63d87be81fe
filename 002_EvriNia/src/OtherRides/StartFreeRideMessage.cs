/*
 * An empty message type: publishing one asks FreeRideViewModel to start a free ride.
 */
namespace EvriNia.OtherRides {

    public class StartFreeRideMessage {
     public StartFreeRideMessage(){
    }

    }
}
