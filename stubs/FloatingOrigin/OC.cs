// Stand-in for the floating-origin framework's OC parts (not in the project): the vehicle list, avatar gravity and the camera view in use.
using System.Collections.Generic;
using CFO;
using UnityEngine;

namespace OC
{
    public static class Vehicles
    {
        static readonly List<Vehicle> vehicles = new List<Vehicle>();
        static GameObject vehiclesGroup;

        public static Vehicle currentVehicle;
        public static bool externalController;

        /// <summary>
        /// The group's first child is the player's avatar; it becomes the current vehicle.
        /// </summary>
        public static void InitVehicles(GameObject group)
        {
            vehiclesGroup = group;
            vehicles.Clear();
            var avatar = new Human();
            avatar.VehicleInit(group.transform.GetChild(0).gameObject);
            vehicles.Add(avatar);
            currentVehicle = avatar;
        }

        public static GameObject GetVehiclesGroup() => vehiclesGroup;

        public static void AddVehicle(Vehicle vehicle) => vehicles.Add(vehicle);

        public static void SetExternalVehicle(bool flag) => externalController = flag;

        public static bool ISExternalController() => externalController;

        /// <summary>
        /// The next vehicle in the list, after the last the first, becomes current; its object is activated.
        /// </summary>
        internal static void SwitchToNext()
        {
            currentVehicle = vehicles[(vehicles.IndexOf(currentVehicle) + 1) % vehicles.Count];
            currentVehicle.vehichleObj.SetActive(true);
        }

        public static void SetToHumanThirdPerson() => currentVehicle = vehicles.Find(v => v is Human);
    }

    public static class Phys
    {
        public static bool avatarGravOn;

        public static void SetGrav(bool on)
        {
            avatarGravOn = on;
            Vehicles.currentVehicle.rb.useGravity = on;
        }
    }

    /// <summary>
    /// Told by CFOPlayerViewf which view is active, after it has switched the cameras.
    /// </summary>
    public static class CameraPerspectives
    {
        public static bool thirdPerson;

        public static void Set1PView() => thirdPerson = false;

        /// <summary>
        /// The third-person camera, when there is one, goes to the current vehicle's third-person
        /// position.
        /// </summary>
        public static void Set3PView()
        {
            thirdPerson = true;
            if (GameObject.FindGameObjectWithTag("CFO3PCam") != null)
                CFOPlayerViewf.Change3PZPos(Vehicles.currentVehicle.Get3PPos());
        }
    }
}
