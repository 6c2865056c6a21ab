/*
 * Runs a device's two command passes for one type name. The factory creates the device, then the
 * primary pass and the secondary pass run in that order, using the token and flags the factory
 * holds.
 */
using System;
using System.Threading.Tasks;

namespace mdaTool.factory
{
    class CommandStore
    {
        private SimpleCommandFactory _factory;

        public CommandStore(SimpleCommandFactory factory)
        {
            _factory = factory;
        }

        public async Task ExecuteCommand(string type)
        {
            DMSDevice device = _factory.CreateDevice(type);

            // Primary command set
            await device.ExexutePrimaryCommand(_factory._tokenSource);

            // Secondary command set
            await device.ExexuteSecondaryCommand(_factory._isSelectedDevice, _factory._isForce, _factory._tokenSource);
        }

    }
}
