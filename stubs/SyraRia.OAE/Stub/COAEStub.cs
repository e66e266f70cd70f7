// Stand-in for the sensor SDK's device-level calls (firmware, flash, LED light show, biometric
// unit). The device is described by sensor.properties in the sensor folder (key=value; missing
// keys give false / 0), and the state these calls set is written to device.state there.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SyraRia.OAE.Stub
{
    public class COAEStub
    {
        private static readonly COAEStub m_objInstance = new COAEStub();

        private COAEStub()
        {
        }

        public static COAEStub GetInstance()
        {
            return m_objInstance;
        }

        public eSDKType GetSDKType()
        {
            return COAE.GetInstance().GetSDKType();
        }

        public void WBFInitializeBioUnitID(uint bioUnitID)
        {
            SensorFolder.WriteState("BioUnitID", bioUnitID.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The five device values of sensor.properties: SecuritySensor, FlashStorage, SensorID (a
        /// number, decimal or 0x hex), CompareOnChip, PowerOnFlash. True while the sensor is connected.
        /// </summary>
        public bool GetSensorAllProperty(out bool bSecuritySensor, out bool bFlashStorage, out int iSensorID, out bool bCompareOnChip, out bool bPowerOnFlash)
        {
            Dictionary<string, string> properties = SensorFolder.ReadProperties();
            bSecuritySensor = Flag(properties, "SecuritySensor");
            bFlashStorage = Flag(properties, "FlashStorage");
            iSensorID = Number(properties, "SensorID");
            bCompareOnChip = Flag(properties, "CompareOnChip");
            bPowerOnFlash = Flag(properties, "PowerOnFlash");
            return COAE.GetInstance().IsSensorConnected();
        }

        public void RecoverySensorFlash()
        {
            SensorFolder.WriteState("FlashRecovered", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
        }

        public bool SupportLED()
        {
            return Flag(SensorFolder.ReadProperties(), "SupportLED");
        }

        public void EnableLightShow(bool bEnable)
        {
            SensorFolder.WriteState("LightShowEnabled", bEnable.ToString());
        }

        public void SetLightShow(string strPath)
        {
            SensorFolder.WriteState("LightShow", strPath);
        }

        private static bool Flag(Dictionary<string, string> properties, string key)
        {
            string text;
            bool value;
            return properties.TryGetValue(key, out text) && bool.TryParse(text, out value) && value;
        }

        private static int Number(Dictionary<string, string> properties, string key)
        {
            string text;
            if (!properties.TryGetValue(key, out text))
                return 0;
            int value;
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return int.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value) ? value : 0;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }
    }
}
