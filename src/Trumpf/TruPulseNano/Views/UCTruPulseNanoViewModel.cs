/*
 * Backs a test view for a TruPulseNano laser: the user picks a command, fills in one text field
 * per argument and sends it. Selecting a command rebuilds Arguments from the device's argument
 * count and optional labels. SendCommand builds the packet through the device, shows it as hex in
 * Sent and awaits the reply. It then shows the reply in Received and decodes it into LastPacket as
 * a command name with numbered arguments. Errors from building, sending or parsing are written
 * into LastPacket.Command instead of propagating.
 */
using Aurora;
using Aurora.View;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace AuroraLaser.Trumpf.TruPulseNano.Views
{
    public class UCTruPulseNanoViewModel : NotifyPropertyChangedBase
    {
        private IAuroraEnvironment _env;
        /// <summary>
        /// Looked up by id with 'as', so it is null when the id names another device type;
        /// SendCommand then fails inside its try block and shows a send error.
        /// </summary>
        private LaserDeviceTruPulseNano _trupulsenano;
        private string _sent;
        private string _received;

        public string Sent
        {
            get => _sent;
            set => SetProperty(ref _sent, value);
        }

        public string Received
        {
            get => _received;
            set => SetProperty(ref _received, value);
        }

        /// <summary>
        /// The setter sends no change notification; the view sees updates through PacketInfo's own
        /// Command property and its Arguments collection.
        /// </summary>
        public PacketInfo LastPacket { get; set; }

        /// <summary>
        /// One entry per argument of SelectedCommand, read in order by SendCommand; the same
        /// collection is cleared and refilled, never replaced.
        /// </summary>
        public ObservableCollection<ArgumentInfo> Arguments { get; } = new ObservableCollection<ArgumentInfo>();


        public ObservableCollection<LaserDeviceTruPulseNano.TrupulseNanoCommand> CommandList { get; }

        public ICommand CMD_SendCommand { get; set; }

        private LaserDeviceTruPulseNano.TrupulseNanoCommand _selectedCommand;
        public LaserDeviceTruPulseNano.TrupulseNanoCommand SelectedCommand
        {
            get => _selectedCommand;
            set
            {
                // Arguments are rebuilt only when the selection actually changes, so reselecting
                // the same command keeps the values already typed.
                if (SetProperty(ref _selectedCommand, value))
                {
                    UpdateArguments();
                }
            }
        }

        public UCTruPulseNanoViewModel(IAuroraEnvironment env, string deviceId)
        {
            this._env = env;
            _trupulsenano = _env.DeviceManager[deviceId] as LaserDeviceTruPulseNano;
            LastPacket = new PacketInfo();
            CMD_SendCommand = new DelegateCommand(SendCommand);
            // Enum.GetValues lists the commands sorted by numeric value; the first becomes the
            // initial selection, which also fills Arguments.
            CommandList = new ObservableCollection<LaserDeviceTruPulseNano.TrupulseNanoCommand>( 
                System.Enum.GetValues(typeof(LaserDeviceTruPulseNano.TrupulseNanoCommand)).Cast<LaserDeviceTruPulseNano.TrupulseNanoCommand>());
            if (CommandList.Count > 0)
            {
                SelectedCommand = CommandList[0];
            }
        }
        private void UpdateArguments()
        {
            Arguments.Clear();

            // A command with no entry in CommandArguments gets no fields. Item1 is the count: for
            // example a count of 3 with two descriptions gives the two descriptions plus 'Argument
            // 3'.
            if (LaserDeviceTruPulseNano.CommandArguments.TryGetValue(SelectedCommand, out var argInfo))
            {
                int count = argInfo.Item1;

                string[] descriptions = null;
                // Descriptions are optional; a missing entry leaves descriptions null and every
                // field gets a numbered label.
                LaserDeviceTruPulseNano.CommandArgumentDescriptions.TryGetValue(SelectedCommand, out descriptions);

                for (int i = 0; i < count; i++)
                {
                    string desc = (descriptions != null && i < descriptions.Length)
                        ? descriptions[i]
                        : $"Argument {i + 1}";

                    Arguments.Add(new ArgumentInfo(desc));
                }
            }
        }

        public class ArgumentInfo : NotifyPropertyChangedBase
        {
            private string _value;
            public string Value
            {
                get => _value;
                set => SetProperty(ref _value, value);
            }
            public string Description { get; set; }

            public ArgumentInfo(string description)
            {
                Description = description;
                // Starts as an empty string so SendCommand never passes null for a field left
                // untouched.
                _value = ""; //기본값
            }
        }
        public class PacketInfo : NotifyPropertyChangedBase
        {
            private string command;
            public string Command
            {
                get => command;
                set => SetProperty(ref command, value);
            }

            public ObservableCollection<IndexedArgument> Arguments { get; set; } = new ObservableCollection<IndexedArgument>();
        }

        //Indexed Value Model
        public class IndexedArgument : NotifyPropertyChangedBase
        {
            public int Index { get; set; }
            public object Value { get; set; }
        }


        /// <summary>
        /// Async void because it is bound as a command handler; an exception from packet creation
        /// or the send is shown as the parsed result, as a parse error is.
        /// </summary>
        private async void SendCommand(object obj)
        {
            // Values are taken in display order, so the i-th field becomes the i-th packet
            // argument.
            string[] args = Arguments.Select(a => a.Value).ToArray();

            byte[] response;
            try
            {
                //1. Creare Packet
                var packet = _trupulsenano.CreateCommandPacket(SelectedCommand, args);
                // Each byte appears as two-digit uppercase hex; for example bytes 2 and 255 become
                // '0x02 0xFF'.
                Sent = string.Join(" ", packet.Select(x => $"0x{x:X2}"));

                //2. Send packet and receive response
                response = await _trupulsenano.SendandReceiveAsync(packet);
            }
            catch (Exception ex)
            {
                // Received keeps its earlier text here; only LastPacket shows the failure.
                LastPacket.Command = $"[Send Error] {ex.Message}";
                LastPacket.Arguments.Clear();
                return;
            }

            //3. Check response
            if (response != null)
            {
                Received = string.Join(" ", response.Select(x => $"0x{x:X2}"));
                ParseResponsePacket(response);  // 응답 파싱
            }
            else
            {
                // A null reply clears the decoded view so no stale result from an earlier send
                // remains.
                Received = "No Response";
                LastPacket.Arguments.Clear();
                LastPacket.Command = null;
            }
        }

        private void ParseResponsePacket(byte[] response)
        {
            try
            {
                // ParseResponse yields the command code, the argument data and an error text; a
                // non-null error takes precedence over the rest.
                var (cmd, args, error) = _trupulsenano.ParseResponse(response);

                if (error != null)
                {
                    LastPacket.Command = $" Error: {error}";
                    LastPacket.Arguments.Clear();
                    return;
                }

                if (args != null && args.Length > 0)
                {
                    LastPacket.Arguments.Clear();
                    // Enum.GetName gives null for a code that is not defined in the command enum.
                    LastPacket.Command = Enum.GetName(typeof(LaserDeviceTruPulseNano.TrupulseNanoCommand), cmd);

                    // Numbering starts at 1 to match the 'Argument n' labels on the input fields.
                    int i = 1;
                    foreach (var arg in _trupulsenano.ParseArguments((LaserDeviceTruPulseNano.TrupulseNanoCommand)cmd, args))
                    {
                        LastPacket.Arguments.Add(new IndexedArgument
                        {
                            Index = i++,
                            Value = arg
                        });
                    }

                }
                else
                {
                    // With no arguments to decode, the raw command code is shown as hex, for
                    // example 0x1A.
                    LastPacket.Command = $"[Command: 0x{cmd:X2}] OK (No arguments)";
                    LastPacket.Arguments.Clear();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from ParseResponse or ParseArguments are shown like send errors, with
                // the arguments cleared.
                LastPacket.Command = $"[Parse Error] {ex.Message}";
                LastPacket.Arguments.Clear();
            }
        }


    }
}
