/*
 * A single shared EventHandlerProject instance lets parts of the plugin announce a changed project
 * id or a project's activity change. Subscribers attach through Instance, and the On methods raise
 * the events, doing nothing when nobody has subscribed.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using syvavel.Entity;
using System;

namespace syvavel.EventHandlerPlugin
{
    class EventHandlerProject : EventSingleton<EventHandlerProject>
    {
        public event EventHandler<Object> EventHandlerChangedProject;

        public event EventHandler<Object> EventHandlerActivityStatusChangeProject;

        public void OnChangedProject(object sender, string ProjectId)
        {
            EventHandlerChangedProject?.Invoke(sender, ProjectId);
        }

        public void OnActivityStatusChangeProject(object sender, ProjectDescription projectDescription)
        {
            EventHandlerActivityStatusChangeProject?.Invoke(sender, projectDescription);
        }
    }

    public class EventSingleton<T> where T : new()
    {
        protected EventSingleton()
        {
            // While the first instance is being built, the nested initializer has not finished, so
            // Instance reads null; any later construction finds it set and throws.
            if (Instance != null)
            {
                throw new System.Exception("You have tried to create a new singleton class where you should have instanced it. Replace your \"new class()\" with \"class.Instance\"");
            }
        }

        public static T Instance => EventSingletonCreator.instance;

        private class EventSingletonCreator
        {
            static EventSingletonCreator() { }

            internal static readonly T instance = new T();
        }
    }
}
