/*
 * Keeps one dravivioTrainerTypeClass per name. GetOrAdd returns the cached instance, or builds one
 * with the supplied factory and stores it under that object's Name. The lookup and the insert
 * happen under one lock on the dictionary, so concurrent GetOrAdd callers asking for the same name
 * get one instance.
 */
using alroVel.Collections;
using System;
using System.Collections.Generic;

namespace alroVel.Device.Trainer
{
    internal class dravivioTrainerTypeClassCache
    {
        private Dictionary<string, dravivioTrainerTypeClass> cache = new Dictionary<string, dravivioTrainerTypeClass>(64);

        internal dravivioTrainerTypeClassCache()
        {
        }

        internal dravivioTrainerTypeClass GetOrAdd(string name, Func<string, dravivioTrainerTypeClass> createFunc)
        {
            lock (cache)
            {
                var ret = cache.GetValueOrDefault(name);
                if (ret != null)
                    return ret;

                ret = createFunc(name);
                return Add(ret);
            }
        }

        internal dravivioTrainerTypeClass Add(dravivioTrainerTypeClass trainerClass)
        {
            cache.Add(trainerClass.Name, trainerClass);
            return trainerClass;
        }
    }
}
