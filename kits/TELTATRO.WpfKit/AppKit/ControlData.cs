using System.Collections.Generic;

namespace TELTATRO.AppKit
{
    /// <summary>
    /// What a ribbon or menu control shows for a command: the command (its shared instance),
    /// the control's id and the data of the control's kind (e.g. MenuItemData).
    /// </summary>
    public class ControlData
    {
        public ControlData(string id, Command command, object itemData)
        {
            Id = id;
            Command = command;
            ItemData = itemData;
        }

        public string Id { get; }

        public Command Command { get; }

        public object ItemData { get; }
    }

    /// <summary>
    /// The data of a control shown as a menu item.
    /// </summary>
    public class MenuItemData
    {
    }

    /// <summary>
    /// The control data of the commands, one per id.
    /// </summary>
    public static class CommonViewModel
    {
        private static readonly Dictionary<string, ControlData> _controls = new Dictionary<string, ControlData>();

        public static ControlData GetControlData<TCommand, TItemData>(string id)
            where TCommand : Command, new()
            where TItemData : new()
        {
            lock (_controls)
            {
                ControlData data;
                if (!_controls.TryGetValue(id, out data))
                {
                    data = new ControlData(id, Singleton.FromType<TCommand>(), new TItemData());
                    _controls.Add(id, data);
                }
                return data;
            }
        }
    }
}
