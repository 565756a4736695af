using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Geometry
{
    /// <summary>
    /// Named routes, loaded from the data folder and completed by a set of built-in defaults.
    /// </summary>
    public class ProfileCollection : List<Route>
    {
        string path;
        public static ProfileCollection Instance;

        public ProfileCollection()
        {
            // The first collection constructed becomes Instance; later instances keep their own
            // path but never replace the shared reference.
            path = AppPaths.PlugInPath() + StringDecoder.DecodeString4(978986917);
            // Only the first constructed collection is published through Instance, so a later one
            // is never returned by it.
            if (Instance == null)
                Instance = this;
        }

        /// <summary>
        /// Search by name. Returns null if not found.
        /// </summary>
        /// <param name="name">Name to search for.</param>
        /// <returns></returns>
        public Route FindByName(string name)
        {
            // Linear scan with exact, case-sensitive string equality; the first route with a
            // matching name wins.
            foreach (Route p in this)
                if (p.Name == name)
                    return p;
            return null;
        }

        /// <summary>
        /// Replaces the route with the given name, or adds it when there is none.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="route"></param>
        public void AddOrReplace(string name, Route route)
        {
            // Only the first route with a matching name is replaced, so the list position is kept
            // and any later duplicates stay untouched.
            for (int i = 0; i < Count; i++)
                if (this[i].Name == name)
                {
                    this[i] = route;
                    return;
                }
            Add(route);
        }

        public void LoadProfiles()
        {
            AppPaths.SetEchoInput(false);
            string folder = AppPaths.PlugInPath() + StringDecoder.DecryptString2(920046870);
            List<string> files = FileUtilities.ListFiles(folder, StringDecoder.DecryptString3(871140274));
            foreach (string file in files)
            {
                Route p = new Route();
                p.LoadFile(file);
                // When two files carry the same route name, the file listed first is kept and the
                // later ones are dropped.
                if (FindByName(p.Name) == null)
                    Add(p);
            }
            AppPaths.SetModified(false);
            // Defaults are applied after the files, so a built-in route replaces any loaded route
            // that has the same name.
            CreateDefaults();
        }

        public void Flush()
        {
        }

        static Route NewRoute(string name)
        {
            Route route = new Route();
            route.Name = name;
            route.Loaded = true;
            return route;
        }

        static Waypoint NewWaypoint(string sectionName, double angle, double distance, double offset)
        {
            // The section is looked up by name at creation time, so SectionList.Instance
            // must already be loaded; an unknown name passes null into the waypoint.
            return new Waypoint(SectionList.Instance.BuildSections(sectionName), 0.35, angle, distance, offset);
        }

        void CreateDefaults()
        {
            Route route = NewRoute(StringDecoder.DecryptString4(1188681598));
            route.Add(NewWaypoint(StringDecoder.DecodeString(1390533235), -45, 5, 0));
            AddOrReplace(StringDecoder.DecryptString4(1188681598), route);

            route = NewRoute(StringDecoder.DecodeString3(1596659252));
            route.Add(NewWaypoint(StringDecoder.DecodeText(1401822810), -45, 15, 0));
            AddOrReplace(StringDecoder.DecodeString3(1596659252), route);

            route = NewRoute(StringDecoder.DecodeString2(417595520));
            route.Add(NewWaypoint(StringDecoder.DecryptString(428062889), -45, 10, 0));
            route.Add(NewWaypoint(StringDecoder.DecodeText(1401822811), 45, 10, 5));
            AddOrReplace(StringDecoder.DecodeString3(1596659253), route);

            route = NewRoute(StringDecoder.DecodeString2(417595523));
            route.Add(NewWaypoint(StringDecoder.DecryptString(428062889), -45, 35, 0));
            route.Add(NewWaypoint(StringDecoder.DecodeText(1401822810), -45, 35, 5));
            route.Add(NewWaypoint(StringDecoder.DecodeString(1390533235), -45, 35, 10));
            route.Add(NewWaypoint(StringDecoder.DecryptString2(920046869), -45, 35, 15));
            AddOrReplace(StringDecoder.ResolveCachedString(1265196971), route);

            route = NewRoute(StringDecoder.DecryptString4(1188681585));
            route.Add(NewWaypoint(StringDecoder.DecodeString(1390533234), -45, 10, 0));
            route.Add(NewWaypoint(StringDecoder.DecryptString2(920046869), -45, 10, 5));
            AddOrReplace(StringDecoder.ResolveCachedString(1265196968), route);

            route = NewRoute(StringDecoder.DecryptString4(1188681584));
            route.Add(NewWaypoint(StringDecoder.DecodeString(1390533234), -45, 10, 0));
            route.Add(NewWaypoint(StringDecoder.DecryptString2(920046868), -45, 10, 5));
            AddOrReplace(StringDecoder.ResolveCachedString(1265196969), route);

            route = NewRoute(StringDecoder.DecryptString4(1188681587));
            route.Add(NewWaypoint(StringDecoder.DecodeString(1390533235), -45, 10, 0));
            route.Add(NewWaypoint(StringDecoder.DecryptString2(920046869), 45, 10, 0));
            AddOrReplace(StringDecoder.ResolveCachedString(1265196974), route);

            route = NewRoute(StringDecoder.DecryptString4(1188681586));
            route.Add(NewWaypoint(StringDecoder.DecodeString(1390533235), -45, 5, 0));
            route.Add(NewWaypoint(StringDecoder.DecryptString2(920046871), 45, 10, 0));
            route.Add(NewWaypoint(StringDecoder.DecryptString3(871140275), 45, 10, 5));
            AddOrReplace(StringDecoder.DecodeString4(978986916), route);
        }
    }
}
