/*
 * Asks the vendor library for its device prototypes and creates a device for each through its
 * factory. Each device is wrapped in a CamModel and appended to the caller's list, with camCount
 * counting them. A null list throws NullReferenceException. With no prototypes, it returns and
 * leaves camCount at 0.
 */
using System;
using System.Collections.Generic;
using obdaTix.Model;
using VSCOMSVRLib;

namespace obdaTix.Model
{
    public class InitHardware
    {

        List<ICamera> cameras;
        VsComDeviceManager DevManager;

        public int camCount = 0;
        public InitHardware(List<ICamera> _cameras)
        {
            if (_cameras == null) throw new NullReferenceException("InitHardware: arg==null");

            cameras = _cameras;

            // With the vendor's interop assembly this activates the registered COM class.
            DevManager = new VsComDeviceManager();
            DevManager.Initialize();
            VsComPairIterator vsPairDevIter = DevManager.DevicePrototypeList;
            vsPairDevIter.Reset();
            // End is 1 right after Reset when the prototype list is empty.
            if (vsPairDevIter.End == 1)
            {
                return;
            }

            vsPairDevIter.Reset();
            for (; vsPairDevIter.End == 0; vsPairDevIter.Next())
            {
                VsComDevice _device;
                VsComPair pair = vsPairDevIter.Current;
                VsComDeviceCreator deviceCreator = DevManager.CreateFactory(pair);
                _device = deviceCreator.Create();
                

                CamModel cam = new CamModel(_device);
                // The caller's list is filled directly, so cameras and _cameras are the same
                // object.
                _cameras.Add(cam);
  
                camCount++;
            }
        }

    }
}
