/*
 * Holds two helpers. One is a string-array extension that filters port names against
 * COMPortDescriptor's serialPorts. The other is lockableList, a list of COMPort venues in which
 * adding, clearing, counting, updating the last entry, snapshotting and bulk assignment each take
 * listLock.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

using TALRENIX.Mirario.ASX7x00;

namespace extensionsSpace {
  using TALRENIX.Mirario.ASX7x00.VCP_descriptorSpace;

  public static class extensions
  {
    public static string[] RemoveVCPs (this string[] x)
    {
      COMPortDescriptor pVCPs = new COMPortDescriptor();

      // Keeps only the names that appear in serialPorts. A new descriptor is built on each call.
      return Array.FindAll (x, can => pVCPs.serialPorts.Contains(can));
    }

  }
}
/******************/

namespace Talrenix.Mirario
{
using TALRENIX.Mirario.InstrumentSpecific;
using TALRENIX.Mirario.RS232Comm;

internal class lockableList
{
  internal object listLock;
  internal List<COMPort> availables;

  internal lockableList ()
  {
    listLock = new object();
    availables = new List<COMPort>();
  }

  internal ConnectionParams AddLocked (COMPort x)
  {
    lock (listLock)
    {
      availables.Add (x);
      // Returns the same COMPort, typed as its ConnectionParams base.
      return x;
    }
  }

  internal void ClearLocked ()
  {
    lock (listLock)
      availables.Clear();
  }

  internal int lockedCount
  {
    get { lock (listLock) return availables.Count; }
  }

  internal bool AddToLastEntry (string serNo)
  {
    lock (listLock)
    {
      if (availables.Count > 0)
        return (   (availables[availables.Count-1].serNo = serNo)  ==  null   ?   false   :    true);
      else
        return false;
    }
  }

  internal ConnectionParams[] ToArray ()
  {
    // The array is sized under the same lock as the copy.
    ConnectionParams[] x;
    int idx = 0;
    lock (listLock)
    {
      x = new ConnectionParams[availables.Count];
      // idx is captured by the lambda and advances once per element, so x is filled in list order.
      availables.ForEach (element => x[idx++] = element);
    }
    return x;
  }

  public override string ToString ()
  {
    string listing = string.Empty;
    string header = "\nAvailableSerialPorts ...\n";
    // The header line is repeated before every port, and an empty list gives an empty string.
    foreach (COMPort port in availables)
      listing += header + port.address + ": " + port.FirmwareVersion + "\n";
    return listing;
  }

  internal void InsertInEachInstance (DelegateList delegateOverrides, commParamPacket commParametersPacket)
  {
    lock (listLock)
      foreach (var element in availables)
      {
        // Every entry receives the same two values.
        element.pDelegateOverrides = delegateOverrides;
        element.commParameters = commParametersPacket;
      }
  }
}
}
