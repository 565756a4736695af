using System.Collections.Generic;
using System.Threading;
using System.IO.Ports;
using Microsoft.Win32;
using System.IO;
using System;
using System.Text;
using System.Reflection;


namespace TORVITRO.Motion
{
    /// <summary>
    /// Driver for the board over one serial port. Commands are ASCII text ending in ';', and
    /// replies end with '&gt;'.
    /// </summary>
    [Obfuscation]
    public class InterpCNC14 : IMotion
    {
        private SerialPort port; //SerialPort utilisé pour la communication avec le port com
        private string port_name; //nom du port communication ex : COM1 
        private int bauds; //vitesse de transmission
        private Parity parity; //Mode pour le bit de parité
        private int data_bit; //8 bits de données par défaut
        private StopBits stop_bit; //mode bit de stop
        private Handshake handshake; //Mode de gestion du flux
        private int timeout; //time out maximal en milisecondes
        /// <summary>
        /// One entry per axis 0 to 3, set by WriteAxe.
        /// </summary>
        private double[] cur_pos; //position courante des axes
        private StreamWriter wr; //Pour sauvegarder la trace de communication
        private Mutex mutex_write; //utilisé pour la synchronisation entre plusieurs threads pour l'écriture sur le port série
        /// <summary>
        /// Query methods hold this mutex across a whole command and its reply, and Send takes
        /// mutex_write inside it. Keep that order (read, then write) everywhere, so two threads
        /// never each hold one mutex while waiting for the other.
        /// </summary>
        private Mutex mutex_read; //utilisé pour la synchronisation entre plusieurs threads pour la lecture sur le port série
        /// <summary>
        /// Guards ReadAxes against overlapping calls.
        /// </summary>
        private bool reading_axes; //envoi le message pour lire l'etat des axes
        private char escape_char; //caractere d'échappement envoyé pour arreter l'exécution
        /// <summary>
        /// Indicateur d'annulation des changements appliqués
        /// </summary>
        private bool canceled;
        private bool log; //active le log sur le port série
        /// <summary>
        /// The last rate put in a V term. 0 means none yet.
        /// </summary>
        private double speed;
        private string country;
        /// <summary>
        /// Move commands waiting for Flush or Flush2, stored without their ';'.
        /// </summary>
        private List<string> buffer;
        private bool is_running;
        string log_path;
        bool is_disposed;

        /// <summary>
        /// Problématique d'utilisation des axes (absolue ou incrémentale)
        /// </summary>
        [Obfuscation]
        public bool UseAbsolute
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// nombre d'axes accessibles
        /// </summary>
        [Obfuscation]
        public int AxeCount
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// Nombre d'entrées disponibles
        /// </summary>
        [Obfuscation]
        public int ReadPortCount
        {
            get
            {
                return 10;
            }
        }

        /// <summary>
        /// Nombre de sorties disponibles
        /// </summary>
        [Obfuscation]
        public int WritePortCount
        {
            get
            {
                return 8;
            }
        }
        /// <summary>
        /// Taille max des points gérées
        /// </summary>
        [Obfuscation]
        public int PoolAxes
        {
            get
            {
                return 2000;
            }
        }
        /// <summary>
        /// Taille max du buffer de polyline
        /// </summary>
        [Obfuscation]
        public int PoolPorts
        {
            get
            {
                return 0;
            }
        }
        /// <summary>
        /// Precision in mm : the smallest movement to be made in question of calculation
        /// </summary>
        [Obfuscation]
        public double Precision
        {
            get
            {
                return 0.05; ;
            }
        }
        /// <summary>
        /// Path of the main driver used
        /// </summary>
        [Obfuscation]
        public string DriverPath
        {
            set
            {
            }
        }
        /// <summary>
        /// Active le log du port série
        /// </summary>
        [Obfuscation]
        public bool Log
        {
            set
            {
                log = value;
            }
        }
        /// <summary>
        /// Retourne True si le flush est encours d'execution
        /// </summary>
        [Obfuscation]
        public bool IsRunning
        {
            get
            {
                return is_running;
            }
        }
        /// <summary>
        /// Indique si un port peut être passé en mode PWM
        /// </summary>
        [Obfuscation]
        public bool CanSetPWMPort
        {
            get { return false; }
        }


        /// <summary>Voir la définition dans l'interface <see cref="CncInterface.IMotion"/>.</summary>
        [Obfuscation]
        public event MotionErrorHandler Error;

        /// <summary>Déclenche l'événement <see cref="Error"/>.</summary>
        [Obfuscation]
        protected void OnError(string message)
        {
            if (Error != null)
                Error.Invoke(this, message);
        }

        /// <summary>
        /// Constructeur de la classe de tentative d'identification du port
        /// et de création du port série
        /// </summary>
        public InterpCNC14()
        {
            port = new SerialPort();
            {
                // The first listed serial port is the default. An empty name means none was found.
                string[] names = SerialPort.GetPortNames();
                if (names.Length > 0)
                    port_name = names[0];
                else
                    port_name = "";
            }
            // 115200 is the rate used after Open's switch. The port itself first opens at 19200.
            bauds = 115200; //valeurs par défaut
            parity = Parity.None;
            data_bit = 8;
            stop_bit = StopBits.One;
            handshake = Handshake.XOnXOff;
            timeout = 5000;
            cur_pos = new double[4];
            // The tick count makes the system-wide mutex names differ between instances created at
            // different ticks. Two instances created in the same tick share the names.
            mutex_write = new Mutex(false, "INTERPCNC1_4_MUTEX_WRITE" + Environment.TickCount.ToString());
            mutex_read = new Mutex(false, "INTERPCNC1_4_MUTE_READ" + Environment.TickCount.ToString());
            escape_char = Encoding.ASCII.GetString(new byte[] { 0x1B })[0];
            country = "English";
            log = false;
            log_path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\RenbeTro\\PririTra2\\InterpCNC14.log";
            buffer = new List<string>();
            is_disposed = false;
            // An error raised here reaches no handler, since none can be attached before the
            // constructor returns.
            set_port();
        }

        [Obfuscation]
        public void Dispose()
        {
            // This is set first so that Send, send_port and the read loops stop waiting before
            // Close runs.
            is_disposed = true;
            Close();
            port.Dispose();
        }

        private bool check_port_name()
        {
            // Keeps port_name if it is still listed, and otherwise falls back to the first listed
            // port. It returns false, and empties port_name, only when no port exists.
            string[] names = SerialPort.GetPortNames();
            if (port_name != "")
            {
                bool find = false;
                foreach (string name in names)
                    if (name == port_name)
                    {
                        find = true;
                        break;
                    }
                if (!find)
                {
                    if (names.Length > 0)
                    {
                        port_name = names[0];
                        return true;
                    }
                    else
                        port_name = "";
                }
                else
                    return true;
            }
            else
            {
                if (names.Length > 0)
                {
                    port_name = names[0];
                    return true;
                }
                else
                    port_name = "";
            }
            return false;
        }
        private bool set_port()
        {
            try
            {
                if (check_port_name())
                {
                    port.PortName = port_name;
                    // This is not bauds: every session starts at 19200, and Open moves to bauds
                    // only after its WS command.
                    port.BaudRate = 19200;
                    port.Parity = parity;
                    port.DataBits = data_bit;
                    port.StopBits = stop_bit;
                    port.Handshake = handshake;
                    port.ReadTimeout = timeout;
                    // Writes may wait five times longer than reads: with the default 5000 ms, that
                    // is 25000 ms.
                    port.WriteTimeout = timeout * 5;
                    return true;
                }
                else
                {
                    OnError("No serial port detected");
                }
            }
            catch (Exception ex)
            {
                OnError(ex.Message);
            }
            return false;
        }
        /// <summary>méthode d'ouverture du port série, initialisation des paramètres</summary>
        [Obfuscation]
        public bool Open()
        {
            // Cleared so the instance can be opened again after Dispose.
            is_disposed = false;
            ReadRegistryUserPath();
            // An existing log is deleted at each Open when logging is on. The writer is created
            // only after the rate switch, so the handshake traffic is never logged.
            if (log)
                if (File.Exists(log_path))
                    File.Delete(log_path);
            wr = null;
            canceled = false;
            // Resets the cached rate so the first move after opening always includes its V term.
            speed = 0;
            try
            {
                if (set_port())
                {
                    port.Open();
                    port.DiscardInBuffer();
                    port.DiscardOutBuffer();
                    EmergencyStop();
                    // WS2 is sent only for 115200 and WS3 only for 256000. Any other value of
                    // bauds sends neither before the rate switch below.
                    if (bauds == 115200)
                        send_force("WS2");
                    if (bauds == 256000)
                        send_force("WS3");
                    clean();
                    port.Close();
                    // Open always reaches the board at 19200 baud first, because set_port fixes
                    // that rate. The WS command above goes out at that rate, and only then is the
                    // port reopened at the configured rate. Keep this order when changing the rate
                    // handling.
                    port.BaudRate = bauds;
                    port.Open();
                    port.DiscardInBuffer();
                    port.DiscardOutBuffer();
                    EmergencyStop();
                    clean();
                    if (log)
                        wr = new StreamWriter(log_path);
                }

            }
            catch (Exception ex)
            {
                OnError(ex.Message);
            }
            // Reports whether the port ended up open. Failures are raised through Error rather
            // than thrown.
            return port.IsOpen;
        }

        /// <summary>Méthodes pour fermer le port COM</summary>
        [Obfuscation]
        public bool Close()
        {
            // Raising canceled makes every read loop return its default value. It stays raised
            // until Open clears it.
            canceled = true;
            if (wr != null)
                wr.Close();
            if (port.IsOpen)
            {
                
                // WS0 goes through send_force, which skips the write mutex and the is_disposed
                // check, so it is still sent when Close runs from Dispose. One second of input is
                // then drained before the port closes.
                send_force("WS0");
                clean() ;
                port.Close();
            }
            return true;
        }

        /// <summary>
        /// Discards incoming bytes for a full second, so anything the board sends in that window is
        /// lost. The int subtraction of TickCount values stays correct when the counter wraps.
        /// </summary>
        void clean()
        {
            int time = Environment.TickCount;
            while (Environment.TickCount - time < 1000)
            {
                port.DiscardInBuffer();
                Timer.DoEvents();
            }
        }

        [Obfuscation]
        public void Cancel()
        {
            // Read loops then return 0 or "" at once, and keep doing so until Open or
            // TestConnection clears the flag.
            canceled = true;
        }
        /// <summary>
        /// Envoie la chaine de caractères dans le buffer
        /// </summary>
        /// <param name="s"></param>
        [Obfuscation]
        public void Send(string s)
        {
            // Waits in 100 ms slices so a Dispose during the wait ends it. Once disposed, nothing
            // is written.
            while (!mutex_write.WaitOne(100) && !is_disposed)
                Timer.DoEvents();
            if (is_disposed)
                return;
            send_port(s);
            mutex_write.ReleaseMutex();
        }
        /// <summary>
        /// Each command is framed by a trailing ';'. Only a completed write ends the loop. A
        /// timeout, or any other exception after raising Error, retries the same bytes for as long
        /// as the port is open and the object is not disposed.
        /// </summary>
        private void send_port(string s)
        {
            bool timeout = true;
            byte[] buff = Encoding.ASCII.GetBytes(s + ";");
            while (timeout && port.IsOpen && !is_disposed)
            {
                try
                {
                    port.Write(buff, 0, buff.Length);
                    timeout = false;
                }
                catch (TimeoutException)
                {
                    Timer.DoEvents();
                    log_in_file("Timeout : " + port.BytesToWrite);
                }
                catch (Exception ex)
                {
                    OnError(ex.Message);
                }
            }
            log_in_file(s + ";");
        }

        /// <summary>
        /// Envoie la totalité du buffer pour l'execution
        /// </summary>
        [Obfuscation]
        public void Flush()
        {
            // Each buffered command is written and logged as its own frame, in the order it was
            // added. The buffer is then emptied and IsRunning reports true, even when the buffer
            // was empty.
            StringBuilder message = new StringBuilder();
            foreach (string cmd in buffer)
            {
                string trame = cmd + ";";
                bool timeout = true;
                byte[] buff = Encoding.ASCII.GetBytes(trame.ToString());
                while (timeout && port.IsOpen && !is_disposed)
                {
                    try
                    {
                        port.Write(buff, 0, buff.Length);
                        timeout = false;
                    }
                    catch (TimeoutException)
                    {
                        Timer.DoEvents();
                        log_in_file("Timeout : " + port.BytesToWrite);
                    }
                    catch (Exception ex)
                    {
                        OnError(ex.Message);
                    }
                }
                log_in_file(trame);
            }
            
            buffer.Clear();
            is_running = true;
        }

        /// <summary>
        /// Same effect as Flush, but all buffered commands are joined into one write, e.g.
        /// "lX10;lY20;" for two commands.
        /// </summary>
        public void Flush2()
        {
            StringBuilder message = new StringBuilder();
            foreach (string cmd in buffer)
            {
                message.Append(cmd);
                message.Append(";");
            }

            bool timeout = true;
            {
                byte[] buff = Encoding.ASCII.GetBytes(message.ToString());
                while (timeout && port.IsOpen && !is_disposed)
                {
                    try
                    {
                        port.Write(buff, 0, buff.Length);
                        timeout = false;
                    }
                    catch (TimeoutException)
                    {
                        Timer.DoEvents();
                        log_in_file("Timeout : " + port.BytesToWrite);
                    }
                    catch (Exception ex)
                    {
                        OnError(ex.Message);
                    }
                }
                if (wr != null)
                    foreach (string cmd in buffer)
                        log_in_file(cmd + ";");
                buffer.Clear();
                is_running = true;
            }
        }
        /// <summary>
        /// Tente une connection avec un timeout en milisec
        /// </summary>
        /// <returns></returns>
        private bool send_test(string s, int timeout)
        {
            // Writes once with a temporary write timeout and restores the previous one in finally.
            // Any exception simply yields false.
            bool ok = false;
            int bak = port.WriteTimeout;
            port.WriteTimeout = timeout;
            try
            {
                byte[] buff = Encoding.ASCII.GetBytes(s + ";");
                port.Write(buff, 0, buff.Length);
                ok = true;
            }
            catch { }
            finally
            {
                port.WriteTimeout = bak;
            }
            return ok;
        }

        private void send_force(string s)
        {
            // One write attempt, with no lock and no retry. A timeout is swallowed and other
            // exceptions raise Error.
            try
            {
                {
                    byte[] buff = Encoding.ASCII.GetBytes(s + ";");
                    port.Write(buff, 0, buff.Length);
                }
            }
            catch (TimeoutException)
            {
                Timer.DoEvents();
            }
            catch (Exception ex)
            {
                OnError(ex.Message);
            }
        }

        /// <summary>
        /// renvoie le nombre représenté par la chaine de caractères reçue par la carte
        /// caractères d'entrées $XXXXXXXX> X en hexa 1 caractère = 4bits
        /// </summary>
        /// <returns></returns>
        public double read_double()
        {
            // The reply is read from its first byte up to '>', then the first and last bytes are
            // dropped and the rest is parsed as hexadecimal. Example: "$000000FF>" gives 255.
            // Eight digits starting with 8 or above give a negative value, e.g. "FFFFFFFF" gives
            // -1. There is no time limit while nothing arrives. The method returns 0 once
            // canceled, closed or disposed. A ReadByte timeout in mid-reply is logged, the partial
            // reply is dropped, and reading starts over on whatever arrives next.
            while (!canceled && port.IsOpen && !is_disposed)
            {
                try
                {
                    if (port.BytesToRead > 0)
                    {
                        List<byte> byte_buff = new List<byte>();
                        byte cur = 0;
                        do
                        {
                            cur = (byte)port.ReadByte();
                            byte_buff.Add(cur);
                        }
                        while (cur != '>');
                        {
                            //transformation en string
                            string s = Encoding.ASCII.GetString(byte_buff.GetRange(1, byte_buff.Count - 2).ToArray());
                            //en int en prenant soin de l'encodage en bits
                            return Convert.ToInt32(s, 16);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogData(ex.Message);
                }
                Timer.DoEvents();
            }
            return 0;
        }
        public double read_int()
        {
            // Same framing as read_double, but the middle is parsed as decimal. A non-numeric
            // reply is logged and the loop waits for the next one.
            while (!canceled && port.IsOpen && !is_disposed)
            {
                try
                {
                    if (port.BytesToRead > 0)
                    {
                        List<byte> byte_buff = new List<byte>();
                        byte cur = 0;
                        do
                        {
                            cur = (byte)port.ReadByte();
                            byte_buff.Add(cur);
                        }
                        while (cur != '>');
                        {
                            //transformation en string
                            string s = Encoding.ASCII.GetString(byte_buff.GetRange(1, byte_buff.Count - 2).ToArray());
                            //en int
                            return Convert.ToInt32(s);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogData(ex.Message);
                }
                Timer.DoEvents();
            }
            return 0;
        }
        public string read_string()
        {
            int t = Environment.TickCount;
            // The 5 s limit applies only while nothing has arrived. Once a byte is seen, the reply
            // is read up to '>' however long that takes. A reply that is just '>' gives an empty
            // string.
            while (!canceled && port.IsOpen && !is_disposed)
            {
                try
                {
                    if (port.BytesToRead > 0)
                    {
                        List<byte> byte_buff = new List<byte>();
                        byte cur = 0;
                        do
                        {
                            cur = (byte)port.ReadByte();
                            byte_buff.Add(cur);
                        }
                        while (cur != '>');
                        {
                            //transformation en string
                            if (byte_buff.Count > 1)
                                return Encoding.ASCII.GetString(byte_buff.GetRange(1, byte_buff.Count - 2).ToArray());
                            else
                                return "";
                        }
                    }
                    else
                    {
                        if (Environment.TickCount - t > 5000)
                            return "";
                    }
                }
                catch(Exception ex)
                {
                    LogData(ex.Message);
                }
                Timer.DoEvents();
            }
            return "";
        }
        public void read_clean()
        {
            try
            {
                List<byte> byte_buff = new List<byte>();
                byte[] buff = new byte[1];
                // buff[0] starts at 0, so at least one byte is read. Reading stops after '>', and
                // any error ends it silently.
                while (buff[0] != '>' && port.IsOpen && !is_disposed)
                {
                    port.Read(buff, 0, 1);
                    byte_buff.AddRange(buff);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Ouvre le port, interroge la carte (commande RI) et retourne ses informations si elle répond
        /// </summary>
        /// <returns>string de résultat de l'interrogation de la carte</returns>
        [Obfuscation]
        public string TestConnection()
        {
            Open();
            // canceled is raised during the probe and lowered again before GetInfo reads replies.
            canceled = true;
            string result = "";
            bool connected = send_test("RI", 5000);
            int timeout = Environment.TickCount;
            while (Environment.TickCount - timeout < 1000)
                Timer.DoEvents();
            // The board counts as connected only if some byte arrived within the second.
            connected = port.BytesToRead > 0;
            canceled = false;
            if (connected)
            {
                // The RI reply is dropped here, because GetInfo sends RI again and reads its own
                // replies.
                port.DiscardInBuffer();
                result = GetInfo();
            }
            Close();
            return result;
        }

        [Obfuscation]
        public void LogData(string d)
        {
            // Unlike log_in_file, a write error here is not caught.
            if(wr!=null)
                wr.WriteLine(d);
        }

        /// <summary>
        /// Retourne sous forme de chaine divers paramètres de la carte
        /// identification, versions du bootloader et du firmware
        /// </summary>
        /// <returns></returns>
        [Obfuscation]
        public string GetInfo()
        {
            string msg = "";
            // Five command and reply pairs run under one lock, so no other query's reply can
            // interleave. Result shape: "<RI>\r\nBootloader : <RVBH>.<RVBL>\r\nFirmware :
            // <RVH>.<RVL>".
            mutex_read.WaitOne();
            try
            {
                Send("RI");
                msg = read_string();
                Send("RVBH");
                msg += "\r\nBootloader : " + read_string();
                Send("RVBL");
                msg += "." + read_string();
                Send("RVH");
                msg += "\r\nFirmware : " + read_string();
                Send("RVL");
                msg += "." + read_string();
            }
            finally
            {
                mutex_read.ReleaseMutex();
            }
            return msg;
        }
        /// <summary>
        /// Retourne la date du driver
        /// </summary>
        /// <returns></returns>
        [Obfuscation]
        public DateTime GetDriverDate()
        {
            return new DateTime(2012, 3, 5);
        }
        /// <summary>
        /// Retourne la version du driver
        /// </summary>
        /// <returns></returns>
        [Obfuscation]
        public string GetDriverVersion()
        {
            return "1.0";
        }
        /// <summary>
        /// Retourne le fabricant de la carte
        /// </summary>
        /// <returns></returns>
        [Obfuscation]
        public string GetManufacturer()
        {
            return "Soprolec";
        }

        [Obfuscation]
        public string GetProvider()
        {
            return "RenbeTro";
        }

        /// <summary>
        /// Retourne le modèle de table
        /// </summary>
        /// <returns></returns>
        [Obfuscation]
        public string GetModel()
        {
            return "InterpCNC 1.4";
        }
        /// <summary>
        /// Retourne la valeur au port spécifié
        /// </summary>
        /// <param name="port_num"></param>
        /// <returns></returns>
        [Obfuscation]
        public double ReadPort(int port_num)
        {
            double val = 0;
            mutex_read.WaitOne();
            try
            {
                switch (port_num)
                {
                    case 10:
                        Send("RU");
                        // The raw reply is scaled by 5/255: 255 gives 5.0 and 51 gives 1.0.
                        val = read_double() * 5 / 255;
                        break;
                    default:
                        // Port numbers are 0-based here and 1-based on the board, so port 0 sends
                        // IR1.
                        Send("IR" + (port_num + 1));
                        val = read_int();
                        break;
                }
            }
            finally
            {
                mutex_read.ReleaseMutex();
            }
            return val;
        }
        /// <summary>
        /// [UPDATE] Return values of all limit switches
        /// </summary>
        /// <returns></returns>
        [Obfuscation]
        public double[] ReadPorts()
        {
            int val = 0;
            mutex_read.WaitOne();
            try
            {
                Send("IA");
                val = (int)read_int();
            }
            finally
            {
                mutex_read.ReleaseMutex();
            }
            // Bit i of the IA reply becomes element i. Example: 0x205 gives 1 at indexes 0, 2 and
            // 9, and 0 elsewhere.
            return new double[] {
                (val & 0x01)>0?1:0,
                (val & 0x02)>0?1:0,
                (val & 0x04)>0?1:0,
                (val & 0x08)>0?1:0,
                (val & 0x10)>0?1:0,
                (val & 0x20)>0?1:0,
                (val & 0x40)>0?1:0,
                (val & 0x80)>0?1:0,
                (val & 0x100)>0?1:0,
                (val & 0x200)>0?1:0
            };
        }

        /// <summary>
        /// Met la valeur au port en sortie
        /// </summary>
        /// <param name="port_num"></param>
        /// <param name="value"></param>
        [Obfuscation]
        public void WritePort(int port_num, double value)
        {
            mutex_read.WaitOne();
            try
            {
                // Only outputs 0 to 3 send anything, numbered from 1 on the board. Zero sends OR
                // and any other value sends OS.
                switch (port_num)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                        if (value == 0)
                            Send("OR" + (port_num + 1));
                        else
                            Send("OS" + (port_num + 1));
                        break;
                }
                // A reply is awaited even when nothing was sent. read_string then gives up after 5
                // s.
                read_string();
            }
            finally
            {
                mutex_read.ReleaseMutex();
            }
        }

        /// <summary>
        /// [UPDATE] Update the values of all outpu ports 
        /// </summary>
        /// <param name="value"></param>
        [Obfuscation]
        public void WritePorts(double[] value)
        {
            // value must have at least 10 elements. Any entry above 0 sets its bit, and zero or
            // negative clears it. Example: only value[0] and value[3] positive sends OA9.
            int val = 0;
            if (value[0] > 0)
                val |= 0x01;
            if (value[1] > 0)
                val |= 0x02;
            if (value[2] > 0)
                val |= 0x04;
            if (value[3] > 0)
                val |= 0x08;
            if (value[4] > 0)
                val |= 0x10;
            if (value[5] > 0)
                val |= 0x20;
            if (value[6] > 0)
                val |= 0x40;
            if (value[7] > 0)
                val |= 0x80;
            if (value[8] > 0)
                val |= 0x100;
            if (value[9] > 0)
                val |= 0x200;
            mutex_read.WaitOne();
            try
            {
                Send("OA" + val);
                read_string();
            }
            finally
            {
                mutex_read.ReleaseMutex();
            }
        }
        [Obfuscation]
        public void PWM(int port, double min,double max, double speed)
        {
            mutex_read.WaitOne();
            // speed here is the parameter, not the field MoveAxes uses. Example: min 0, max 24000,
            // speed 12000 gives 0.5 and sends WM250. Results above 500 are capped at 500, but
            // nothing raises a negative result to 0.
            double new_speed = (speed - min) / max;
            int e = Math.Min(500, (int)(500 * new_speed));
            try
            {
                Send("WM" + e);
                read_string();
            }
            finally
            {
                mutex_read.ReleaseMutex();
            }
        }
        //test de position actuelle
        /// <summary>
        /// Retourne la valeur de l'axe spécifié
        /// </summary>
        /// <param name="axe_num"></param>
        /// <returns></returns>
        [Obfuscation]
        public int ReadAxe(int axe_num)
        {
            int val = 0;
            mutex_read.WaitOne();
            try
            {
                // Axis 4 is also accepted here and sends RC. Any other number sends nothing, yet a
                // reply is still awaited.
                switch (axe_num)
                {
                    case 0:
                        Send("RX");
                        break;
                    case 1:
                        Send("RY");
                        break;
                    case 2:
                        Send("RZ");
                        break;
                    case 3:
                        Send("RA");
                        break;
                    case 4:
                        Send("RC");
                        break;
                }
                val = (int)read_int();
            }
            finally
            {
                mutex_read.ReleaseMutex();
            }
            return val;
        }
        /// <summary>
        /// Retourne les valeurs de déplacement sur les axes
        /// </summary>
        /// <returns></returns>
        [Obfuscation]
        public int[] ReadAxes()
        {
            int[] vals = new int[4];
            // A call that finds another one in progress returns all zeros instead of waiting.
            if (!reading_axes)
            {
                reading_axes = true;
                string s = "";
                mutex_read.WaitOne();
                try
                {
                    Send("D");
                    s = read_string();
                }
                finally
                {
                    mutex_read.ReleaseMutex();
                }
                reading_axes = false;
                // The reply is split on "\n\r", and anything but exactly four parts leaves all
                // zeros. The first part loses one leading character and the others two before
                // parsing. A parse failure throws to the caller.
                string[] buff = s.Split(new string[] { "\n\r" }, StringSplitOptions.RemoveEmptyEntries);
                if (buff.Length == 4)
                {
                    vals[0] = int.Parse(buff[0].Substring(1));
                    vals[1] = int.Parse(buff[1].Substring(2));
                    vals[2] = int.Parse(buff[2].Substring(2));
                    vals[3] = int.Parse(buff[3].Substring(2));
                }
                reading_axes = false;
            }
            return vals;
        }


        /// <summary>
        /// positionne l'axe spécifié du nombre de step en paramètre
        /// </summary>
        /// <param name="axe_num"></param>
        /// <param name="step"></param>
        [Obfuscation]
        public void WriteAxe(int axe_num, int step)
        {
            mutex_read.WaitOne();
            try
            {
                switch (axe_num)
                {
                    case 0:
                        Send("WX" + step);
                        break;
                    case 1:
                        Send("WY" + step);
                        break;
                    case 2:
                        Send("WZ" + step);
                        break;
                    case 3:
                        Send("WA" + step);
                        break;
                    case 4:
                        Send("WC" + step);
                        break;
                }
                // The cached position is updated before the reply is read. Axis 4 (WC) has no
                // cached entry.
                if (axe_num != 4)
                    cur_pos[axe_num] = step;
                read_string();
            }
            finally
            {
                mutex_read.ReleaseMutex();
            }
        }

        /// <summary>
        /// Permet de définir la position courante en tant que position de départ
        /// </summary>
        /// <param name="steps"></param>
        [Obfuscation]
        public void WriteAxes(int[] steps)
        {
            // Needs at least four entries. Each axis is written with its own command and reply, in
            // turn.
            WriteAxe(0, steps[0]);
            WriteAxe(1, steps[1]);
            WriteAxe(2, steps[2]);
            WriteAxe(3, steps[3]);
        }


        /// <summary>
        /// Méthode principale de déplacement des axes
        /// </summary>
        /// <param name="steps"></param>
        /// <param name="hz">Vitesse en hz</param>
        [Obfuscation]
        public bool MoveAxes(int[] steps, int hz)
        {
            // Builds "l", then the major axis, then the other non-zero axes in X, Y, Z, A order.
            // Each axis is a letter (lower case for negative, upper case for positive) followed by
            // its step magnitude. Example: steps {100, -250, 0, 30} at 500 Hz, with a different
            // last rate, gives "ly250X100A30V500". steps needs at least four entries. All zeros
            // sends nothing and returns false. The command is sent at once and no reply is read.
            string str = "l";
            bool ok = false;

            //Determination de l'axe majeur
            int major = 0;
            // The major axis is the one with the largest absolute count. Ties keep the lower index
            // because the comparison is strict.
            for (int i = 1; i < steps.Length; i++)
                if (Math.Abs(steps[i]) > Math.Abs(steps[major]))
                    major = i;

            //Axes majeur
            switch (major)
            {
                case 0:
                    if (steps[0] < 0)
                    {
                        str += "x" + Math.Abs(steps[0]);
                        ok = true;
                    }
                    if (steps[0] > 0)
                    {
                        str += "X" + Math.Abs(steps[0]);
                        ok = true;
                    }
                    break;
                case 1:
                    if (steps[1] < 0)
                    {
                        str += "y" + Math.Abs(steps[1]);
                        ok = true;
                    }
                    if (steps[1] > 0)
                    {
                        str += "Y" + Math.Abs(steps[1]);
                        ok = true;
                    }
                    break;
                case 2:
                    if (steps[2] < 0)
                    {
                        str += "z" + Math.Abs(steps[2]);
                        ok = true;
                    }
                    if (steps[2] > 0)
                    {
                        str += "Z" + Math.Abs(steps[2]);
                        ok = true;
                    }
                    break;
                case 3:
                    if (steps[3] < 0)
                    {
                        str += "a" + Math.Abs(steps[3]);
                        ok = true;
                    }
                    if (steps[3] > 0)
                    {
                        str += "A" + Math.Abs(steps[3]);
                        ok = true;
                    }
                    break;
            }
            //Axes mineur
            if (major != 0 && steps[0] != 0)
            {
                if (steps[0] < 0)
                {
                    str += "x" + Math.Abs(steps[0]);
                    ok = true;
                }
                if (steps[0] > 0)
                {
                    str += "X" + Math.Abs(steps[0]);
                    ok = true;
                }
            }
            if (major != 1 && steps[1] != 0)
            {
                if (steps[1] < 0)
                {
                    str += "y" + Math.Abs(steps[1]);
                    ok = true;
                }
                if (steps[1] > 0)
                {
                    str += "Y" + Math.Abs(steps[1]);
                    ok = true;
                }
            }
            if (major != 2 && steps[2] != 0)
            {
                if (steps[2] < 0)
                {
                    str += "z" + Math.Abs(steps[2]);
                    ok = true;
                }
                if (steps[2] > 0)
                {
                    str += "Z" + Math.Abs(steps[2]);
                    ok = true;
                }
            }
            if (major != 3 && steps[3] != 0)
            {
                if (steps[3] < 0)
                {
                    str += "a" + Math.Abs(steps[3]);
                    ok = true;
                }
                if (steps[3] > 0)
                {
                    str += "A" + Math.Abs(steps[3]);
                    ok = true;
                }
            }

            //vitesse
            if (str != "l" && speed != hz && hz > 0)
            {
                // V is added only when hz is positive and differs from the last rate put in a
                // command, so a repeated rate omits it. Open resets the cached rate to 0, so the
                // first move always carries one.
                str += "V" + hz;
                speed = hz;
            }
            //move
            if (ok)
                Send(str);
            return ok;
        }

        /// <summary>
        /// [UPDATE] Méthode principale de déplacement des axes
        /// A chaque changement de direction clock une pause
        /// [MAJORITY]x[AXIS]V[SPEED]
        /// x : Clockwise (negative direction)
        /// X : Counterclockwise (positive direction)
        /// </summary>
        /// <param name="steps"></param>
        /// <param name="hz">Vitesse en hz</param>
        [Obfuscation]
        public bool MoveAxes(int major, int[] steps, int hz)
        {
            // Same command format as MoveAxes(steps, hz), but the caller names the major axis, and
            // the command is only appended to the buffer until Flush or Flush2. The major axis is
            // always emitted, even with 0 steps (e.g. "lX0"), so any major from 0 to 3 returns
            // true. Other values of major return true only if some axis is non-zero.
            string str = "l";
            bool ok = false;

            //L'axe majoritaire
            switch (major)
            {
                case 0:
                    //Horaire
                    if (steps[0] < 0)
                    {
                        str += "x" + Math.Abs(steps[0]);
                        ok = true;
                    }
                    //anti-horaire
                    else
                    {
                        str += "X" + Math.Abs(steps[0]);
                        ok = true;
                    }
                    break;
                    #region
                case 1:
                    if (steps[1] < 0)
                    {
                        str += "y" + Math.Abs(steps[1]);
                        ok = true;
                    }
                    else
                    {
                        str += "Y" + Math.Abs(steps[1]);
                        ok = true;
                    }
                    break;
                case 2:
                    if (steps[2] < 0)
                    {
                        str += "z" + Math.Abs(steps[2]);
                        ok = true;
                    }
                    else
                    {
                        str += "Z" + Math.Abs(steps[2]);
                        ok = true;
                    }
                    break;
                case 3:
                    if (steps[3] < 0)
                    {
                        str += "a" + Math.Abs(steps[3]);
                        ok = true;
                    }
                    else
                    {
                        str += "A" + Math.Abs(steps[3]);
                        ok = true;
                    }
                    break;
                    #endregion
            }

            //Les autres si elles sont non null
            if (major != 0 && steps[0] != 0)
            {
                if (steps[0] < 0)
                {
                    str += "x" + Math.Abs(steps[0]);
                    ok = true;
                }
                else
                {
                    str += "X" + Math.Abs(steps[0]);
                    ok = true;
                }
            }
            #region
            if (major != 1 && steps[1] != 0)
            {
                if (steps[1] < 0)
                {
                    str += "y" + Math.Abs(steps[1]);
                    ok = true;
                }
                else
                {
                    str += "Y" + Math.Abs(steps[1]);
                    ok = true;
                }
            }
            if (major != 2 && steps[2] != 0)
            {
                if (steps[2] < 0)
                {
                    str += "z" + Math.Abs(steps[2]);
                    ok = true;
                }
                else
                {
                    str += "Z" + Math.Abs(steps[2]);
                    ok = true;
                }
            }
            if (major != 3 && steps[3] != 0)
            {
                if (steps[3] < 0)
                {
                    str += "a" + Math.Abs(steps[3]);
                    ok = true;
                }
                else
                {
                    str += "A" + Math.Abs(steps[3]);
                    ok = true;
                }
            }
            #endregion

            //vitesse
            if (str != "l" && speed != hz && hz > 0)
            {
                // Same rate rule as the immediate MoveAxes. The cached rate changes here even
                // though the command is only buffered.
                str += "V" + hz;
                speed = hz;
            }
            //move
            if (ok)
                buffer.Add(str);
            return ok;
        }
        /// <summary>
        /// [UPDATE] Méthode principale de déplacement des axes (A chaque changement de direction clock une pause)
        /// [MAJORITY]x[AXIS]V[SPEED]
        /// x : Clockwise (negative direction)
        /// X : Counterclockwise (positive direction)
        /// </summary>
        /// <param name="steps"></param>
        /// <param name="hz">Vitesse en hz</param>
        [Obfuscation]
        public bool MoveAxes(int major, int[] steps, int[] dirs, int hz)
        {
            // Direction comes only from the sign of dirs, where 0 counts as positive. Counts are
            // written as given, so steps is expected to hold non-negative magnitudes. Example:
            // major 0, steps {40, 0, 5, 0} and dirs {-1, 1, 1, 1} buffer "lx40Z5" plus any V term.
            string str = "l";
            bool ok = false;

            //L'axe majoritaire
            switch (major)
            {
                case 0:
                    //Horaire
                    if (dirs[0] < 0)
                    {
                        str += "x" + steps[0];
                        ok = true;
                    }
                    //anti-horaire
                    else
                    {
                        str += "X" + steps[0];
                        ok = true;
                    }
                    break;
                #region
                case 1:
                    if (dirs[1] < 0)
                    {
                        str += "y" + steps[1];
                        ok = true;
                    }
                    else
                    {
                        str += "Y" + steps[1];
                        ok = true;
                    }
                    break;
                case 2:
                    if (dirs[2] < 0)
                    {
                        str += "z" + steps[2];
                        ok = true;
                    }
                    else
                    {
                        str += "Z" + steps[2];
                        ok = true;
                    }
                    break;
                case 3:
                    if (dirs[3] < 0)
                    {
                        str += "a" + steps[3];
                        ok = true;
                    }
                    else
                    {
                        str += "A" + steps[3];
                        ok = true;
                    }
                    break;
                    #endregion
            }

            //Les autres si elles sont non null
            if (major != 0 && steps[0] != 0)
            {
                if (dirs[0] < 0)
                {
                    str += "x" + steps[0];
                    ok = true;
                }
                else
                {
                    str += "X" + steps[0];
                    ok = true;
                }
            }
            #region
            if (major != 1 && steps[1] != 0)
            {
                if (dirs[1] < 0)
                {
                    str += "y" + steps[1];
                    ok = true;
                }
                else
                {
                    str += "Y" + steps[1];
                    ok = true;
                }
            }
            if (major != 2 && steps[2] != 0)
            {
                if (dirs[2] < 0)
                {
                    str += "z" + steps[2];
                    ok = true;
                }
                else
                {
                    str += "Z" + steps[2];
                    ok = true;
                }
            }
            if (major != 3 && steps[3] != 0)
            {
                if (dirs[3] < 0)
                {
                    str += "a" + steps[3];
                    ok = true;
                }
                else
                {
                    str += "A" + steps[3];
                    ok = true;
                }
            }
            #endregion

            //vitesse
            if (str != "l" && speed != hz && hz > 0)
            {
                // Same rate rule as the other overloads. The cached rate changes at buffering
                // time.
                str += "V" + hz;
                speed = hz;
            }
            //move
            if (ok)
                buffer.Add(str);
            return ok;
        }
        /// <summary>
        /// Déplacement de type probe sans masque (mode rapide un seul port)
        /// en général il s'agit de la lecture d'un port provenant d'un gyrophare
        /// </summary>
        /// <param name="axe_num">Chiffre correspondant à la table la plus rapide axe à tester</param>
        /// <param name="port">En général un port capteur correspondant à un gyrophare</param>
        /// <param name="state">référence à retourner pour indiquer que le port a été détecté également
        ///                     un gyrophare émet un courant continu donc lorsque l'on touche celui ci
        ///                     1 si contact obtenu, -1 si inversé</param>
        /// <param name="hz">Vitesse du déplacement max (en général petite vitesse jusqu'à ce que
        ///                  le port soit détecté)</param>
        /// <param name="accel">Valeur d'accélération, exemple :10</param>
        /// <returns>Le nombre de pas à la détection du port</returns>
        [Obfuscation]
        public int ProbePositif(int axe_num, int port, int state, int hz, int accel)
        {
            mutex_read.WaitOne();
            string str = "P";
            int res;
            try
            {
                switch (axe_num)
                {
                    case 0:
                        str += "X";
                        break;
                    case 1:
                        str += "Y";
                        break;
                    case 2:
                        str += "Z";
                        break;
                    case 3:
                        str += "A";
                        break;
                }
                // Two probe moves run under one lock. The first goes toward + with NO and the port
                // numbered from 1, and its reply is discarded. The second goes toward - with NC,
                // and its reply is returned. Example: axis 2, port 0, 200 Hz, accel 10 sends
                // "PZ+NO1V200B10" then "PZ-NC1V200B10". An axis outside 0 to 3 leaves the prefix
                // as just "P".
                Send(str + "+NO" + (port + 1) + "V" + hz + "B" + accel);
                read_int();
                Send(str + "-NC" + (port + 1) + "V" + hz + "B" + accel);
                res = (int)read_int();
            }
            finally
            {
                mutex_read.ReleaseMutex();
            }
            return res;
        }
        /// <summary>
        /// Déplacement de type probe sans masque (mode rapide un seul port)
        /// en général il s'agit de la lecture d'un port provenant d'un gyrophare
        /// </summary>
        /// <param name="axe_num">Chiffre correspondant à la table la plus rapide axe à tester</param>
        /// <param name="port">En général un port capteur correspondant à un gyrophare</param>
        /// <param name="state">référence à retourner pour indiquer que le port a été détecté également
        ///                     un gyrophare émet un courant continu donc lorsque l'on touche celui ci
        ///                     1 si contact obtenu, -1 si inversé</param>
        /// <param name="hz">Vitesse du déplacement max (en général petite vitesse jusqu'à ce que
        ///                  le port soit détecté)</param>
        /// <param name="accel">Valeur d'accélération, exemple :10</param>
        /// <returns>Le nombre de pas à la détection du port</returns>
        [Obfuscation]
        public int ProbeNegatif(int axe_num, int port, int state, int hz, int accel)
        {
            mutex_read.WaitOne();
            string str = "P";
            int res;
            try
            {
                switch (axe_num)
                {
                    case 0:
                        str += "X";
                        break;
                    case 1:
                        str += "Y";
                        break;
                    case 2:
                        str += "Z";
                        break;
                    case 3:
                        str += "A";
                        break;
                }
                // Mirror of ProbePositif: the discarded move goes toward - with NO, and the
                // returned one toward + with NC.
                Send(str + "-NO" + (port+1) + "V" + hz + "B" + accel);
                read_int();
                Send(str + "+NC" + (port+1) + "V" + hz + "B" + accel);
                res = (int)read_int();
            }
            finally
            {
                mutex_read.ReleaseMutex();
            }
            return res;
        }
        /// <summary>Méthode reset de la table envoi le caractère d'échappement</summary>
        [Obfuscation]
        public void EmergencyStop()
        {
            // The escape byte is sent with the usual ';' terminator and through the write mutex,
            // unlike the WS commands of Open and Close.
            Send(escape_char.ToString());
        }

        /// <summary>End the emergency state</summary>
        [Obfuscation]
        public void ResetEmergencyStop()
        {
        }
        /// <summary>
        /// Wait for milliseconds
        /// </summary>
        /// <param name="milliseconds"></param>
        [Obfuscation]
        public void Pause(int milliseconds)
        {
            mutex_read.WaitOne();
            try
            {
                // Divided by 100 with integer division: 250 ms sends WD2, and anything under 100
                // ms sends WD0.
                Send("WD" + (milliseconds / 100));
                read_string();
            }
            finally
            {
                mutex_read.ReleaseMutex();
            }
        }
        /// <summary>
        /// Définit la langue des libellés des propriétés
        /// </summary>
        /// <param name="name"></param>
        [Obfuscation]
        public void SetCountry(string name)
        {
            country = name;
        }

        /// <summary>
        /// Return the number of configuration properties available (COM Port, Baudrate, Log)
        /// </summary>
        /// <returns></returns>
        [Obfuscation]
        public int GetPropertiesCount()
        {
            return 3;
        }
        /// <summary>
        /// renvoie le type de propriété suivant l'index passé en paramètre
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        [Obfuscation]
        public object GetProperty(int index)
        {
            // The result lists the current selection first, then every port. Example: ports {COM1,
            // COM3} with COM3 selected gives {COM3, COM1, COM3}. A selection that is no longer
            // listed is replaced by the first port. With no ports, the result is null.
            switch (index)
            {
                case 0:
                    string[] names = SerialPort.GetPortNames();
                    if (names.Length == 0)
                        return null;
                    bool find = false;
                    for (int i = 0; i < names.Length; i++)
                        if (names[i] == port_name)
                            find = true;
                    if (!find)
                        port_name = names[0];
                    string[] buff = new string[names.Length + 1];
                    buff[0] = port_name;
                    for (int i = 0; i < names.Length; i++)
                        buff[i + 1] = names[i];
                    return buff;
                case 1:
                    // The current rate comes first, then the two choices.
                    return new string[3] { bauds.ToString(), "115200", "256000" };
                case 2:
                    return log;
            }
            return null;
        }
        /// <summary>
        /// renvoie le nom de la propriété de l'indice passé en paramètre
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        [Obfuscation]
        public string GetPropertyString(int index)
        {
            switch (index)
            {
                case 0:
                    // An unknown language gives an empty label for indexes 0 and 1.
                    if (country == "English")
                        return "COM Port";
                    else if (country == "Français")
                        return "Port série";
                    else if (country == "Español")
                        return "Puerto serie";
                    break;
                case 1:
                    if (country == "English")
                        return "Baud rate";
                    else if (country == "Français")
                        return "Vitesse de transfert";
                    else if (country == "Español")
                        return "Velocidad";
                    break;
                case 2:
                    return "Log";
            }
            return "";
        }
        /// <summary>
        /// Envoi de la propriété pour affectation
        /// </summary>
        /// <param name="index"></param>
        /// <param name="data"></param>
        [Obfuscation]
        public void SetProperty(int index, object data)
        {
            switch (index)
            {
                case 0:
                    // An array's first element is the selection, matching the layout GetProperty
                    // returns. The new name is applied at the next Open.
                    if (data is Array)
                        port_name = ((string[])data)[0];
                    else
                        port_name = (string)data;
                    break;
                case 1:
                    // Only an array is read, so any other data keeps 115200. Any string other than
                    // "115200" selects 256000. The rate takes effect at the next Open.
                    string lg = "115200";
                    if (data is Array)
                        lg = ((string[])data)[0];
                    if (lg == "115200")
                        bauds = 115200;
                    else
                        bauds = 256000;
                    break;
                case 2:
                    log = (bool)data;
                    break;
            }
        }
        private void ReadRegistryUserPath()
        {
            try
            {
                RegistryKey hklm = Registry.CurrentUser;
                // CreateSubKey creates the key when it is absent. Any registry error is ignored.
                RegistryKey software = hklm.CreateSubKey("Software\\RenbeTro");
                string path = (string)software.GetValue("user_path");
                if (path == null)
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\RenbeTro\\PririTra2";
                path += "\\PririTra2\\InterpCNC14.log";
                software.Close();
                hklm.Close();
            }
            catch (Exception)
            { }
        } 

        private void log_in_file(string s)
        {
            if (wr != null)
            {
                // Write errors on the log are swallowed, so logging never stops port traffic.
                try
                {
                    wr.WriteLine(s);
                }
                catch (Exception)
                { }
            }
        }
    }

}
