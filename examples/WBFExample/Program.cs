/*
 * Drives an IWBFController2 through two enrollments and one verification, and reads the results
 * from the events it raises. An EventSink is advised on the controller's connection point for
 * _IWBFControllerEvents, and the sink's events tell Main when each transaction has moved on or
 * ended. Each Start call returns before its transaction runs, so Main blocks on the sink's events
 * after every start. The order is: initialize, test, list sensors, enroll, count, verify, enroll
 * then abort, count again, unadvise, close.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using InteropWBFLibrary;
using WBFControllerStub;

namespace WBFExample
{
    /// <summary>
    /// Receives the controller's events; Ended is set when a transaction completes, fails or is aborted.
    /// </summary>
    class EventSink : _IWBFControllerEvents
    {
        /// <summary>
        /// These are auto-reset events: a Set stays pending until one WaitOne consumes it, so a
        /// wait that begins after the event fired still returns at once.
        /// </summary>
        public readonly AutoResetEvent Update = new AutoResetEvent(false);
        public readonly AutoResetEvent Ended = new AutoResetEvent(false);
        public int LastCode;
        public int LastDetail;

        public void TestEvent()
        {
            Console.WriteLine("  TestEvent");
        }

        public void TransactionUpdate(int tCode, int tDetail, string description)
        {
            Console.WriteLine("  TransactionUpdate({0}, {1}, \"{2}\")", tCode, tDetail, description);
            LastCode = tCode;
            LastDetail = tDetail;
            Update.Set();
            if (tCode != WBFController.TransactionProgress)
            {
                Ended.Set();
            }
        }
    }

    class Program
    {
        static int Main()
        {
            // On Windows this is the native controller's coclass; here its stand-in.
            IWBFController2 controller = new WBFController();
            EventSink sink = new EventSink();
            // The GUID of the events interface picks the connection point, and Advise gives the
            // cookie that Unadvise needs at the end.
            Guid events = typeof(_IWBFControllerEvents).GUID;
            IConnectionPoint point;
            int cookie;
            ((IConnectionPointContainer)controller).FindConnectionPoint(ref events, out point);
            point.Advise(sink, out cookie);

            Console.WriteLine("InitializeSystem: " + controller.InitializeSystem());
            controller.Test();
            uint count = 0;
            string sensors = "";
            Console.WriteLine("GetSupportedSensors: " + controller.GetSupportedSensors(ref count, ref sensors) + ", " + count + " sensor(s): " + sensors);
            uint unit = uint.Parse(sensors.Split(';')[0].Split(':')[0]);
            string identity = WBFController.CurrentIdentity;

            Console.WriteLine("Enroll finger 1 on unit " + unit + " for " + identity);
            // The enroll runs on the controller's own thread, so the finger count is read only
            // after the sink reports the end.
            controller.StartEnrollTransaction(1, unit);
            sink.Ended.WaitOne();
            string fingers = "";
            uint enrolled = controller.GetSubFactorCount(identity, unit, ref fingers);
            Console.WriteLine("GetSubFactorCount: " + enrolled + " finger(s) [" + fingers + "]");

            Console.WriteLine("Verify " + identity + ": started " + controller.StartVerifyTransaction(identity));
            sink.Ended.WaitOne();
            Console.WriteLine("Verified: " + (sink.LastCode == WBFController.TransactionCompleted) + ", finger " + sink.LastDetail);

            Console.WriteLine("Enroll finger 6, aborted after the first sample");
            // Update is still set from progress events of the earlier transactions, since nothing
            // waited on it; Reset makes the next wait stop at a sample of this enroll.
            sink.Update.Reset();
            controller.StartEnrollTransaction(6, unit);
            sink.Update.WaitOne();
            Console.WriteLine("AbortTransaction: " + controller.AbortTransaction());
            sink.Ended.WaitOne();
            enrolled = controller.GetSubFactorCount(identity, unit, ref fingers);
            Console.WriteLine("GetSubFactorCount: " + enrolled + " finger(s) [" + fingers + "]");

            // Removes the sink by its cookie, so no events reach it after this, including any
            // raised by CloseSystem.
            point.Unadvise(cookie);
            Console.WriteLine("CloseSystem: " + controller.CloseSystem());
            return 0;
        }
    }
}
