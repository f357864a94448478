/*
 * Registers the application's settings views with the Unity container under string keys and
 * attaches the warnings pane to its named region. The constructor only checks and stores the
 * container and region manager it is given. Prism then calls Initialize, which uses both to make
 * the registrations.
 */
using MCManager.Models;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using MCSettings.Views;
using System;

namespace MCSettings
{
    public class MCSettingsModule : IModule
    {

        /// <summary>
        /// These are kept from construction because registration happens later, in Initialize, not
        /// in the constructor.
        /// </summary>
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;

        public MCSettingsModule(IUnityContainer container, IRegionManager regionManager)
        {
            // Both dependencies are required, so a null one fails here at once rather than as a
            // NullReferenceException when Initialize runs.
            if (container == null)
                throw new ArgumentNullException("container");
            if (regionManager == null)
                throw new ArgumentNullException("regionManager");

            _container = container;
            _regionManager = regionManager;
        }

        // IModule member: Defines the registration of this module in container
        public void Initialize()
        {
            // Register views
            _container.RegisterType<Object, MainSettingsView>("MainSettings");
            // Each view is registered with Object as the source type and a key name, which is the
            // form Prism region navigation uses to resolve a target by name. With no lifetime
            // manager, every resolve builds a new view instance.
            _container.RegisterType<Object, ActuatorSettingsView>("ActuatorSettings");
            _container.RegisterType<Object, MotorSettingsView>("MotorSettings");
            _container.RegisterType<Object, UnitsSettingsView>("UnitsSettings");
            _container.RegisterType<Object, BrakeSettingsView>("BrakeSettings");
            _container.RegisterType<Object, IOSettingsView>("IOSettings");
            _container.RegisterType<Object, PowerSettingsView>("PowerSettings");
            _container.RegisterType<Object, LimitsSettingsView>("LimitsSettings");
            _container.RegisterType<Object, ControlSettingsView>("ControlSettings");
            _container.RegisterType<Object, MotionSettingsView>("MotionSettings");
            _container.RegisterType<Object, SourcesSettingsView>("SourcesSettings");
            _container.RegisterType<Object, CommutationSettingsView>("CommutationSettings");
            // Keys do not always follow the class name (Feedbacks, CurrentLoop,
            // SensorAnalogSignalView), so navigation requests must use each key exactly as written
            // here.
            _container.RegisterType<Object, FeedbackSettingsView>("Feedbacks");
            _container.RegisterType<Object, SensorDigitalEncoderView>("SensorDigitalEncoder");
            _container.RegisterType<Object, SensorDigitalHallsView>("SensorDigitalHalls");
            _container.RegisterType<Object, SensorAnalogHallsView>("SensorAnalogHalls");
            _container.RegisterType<Object, SensorAnalogSignalView>("SensorAnalogSignalView");
            _container.RegisterType<Object, SensorSinCosView>("SensorSinCos"); 
            _container.RegisterType<Object, SensorTachometerView>("SensorTachometer");
            _container.RegisterType<Object, LoopsConfigurationView>("LoopsConfiguration");
            _container.RegisterType<Object, LoopsCurrentView>("CurrentLoop");
            _container.RegisterType<Object, LoopsVelocityView>("VelocityLoop");
            _container.RegisterType<Object, LoopsPositionView>("PositionLoop");
            _container.RegisterType<Object, ProfileSettingsView>("ProfileSettings");
            _container.RegisterType<Object, WarningsPaneView>("WarningsPane");
            _container.RegisterType<Object, PDOSettingsView>("PDOSettings");

            // The factory resolves the concrete WarningsPaneView type rather than the WarningsPane
            // key, and Prism invokes it when it populates that region, not at this call.
            _regionManager.RegisterViewWithRegion("WarningsPaneRegion",
                                                 () => _container.Resolve<WarningsPaneView>());
        }


    }

}
