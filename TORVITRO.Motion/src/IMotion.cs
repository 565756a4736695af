/*
 * Defines the contract a machine motion driver exposes to the rest of the program. Counts and
 * Precision describe the hardware, and Open and Close manage the communication port. The remaining
 * calls read and write ports as doubles and axis positions as integer steps. A move is issued with
 * MoveAxes, which takes a major axis, a per-axis step vector and the major axis speed in steps per
 * second, with the other axes scaled in proportion. Flush then waits for the move to end, while
 * Cancel or EmergencyStop interrupt it, and ResetEmergencyStop is needed before new movements are
 * allowed. Faults reach callers through the Error event, and only Open, Close and MoveAxes also
 * report success as a bool. Plugin-specific settings form an indexed list: GetPropertiesCount
 * gives its size, SetProperty at that size appends, and a smaller index updates the entry where
 * supported. Dispose switches off both the port and the log file that Log and LogData control.
 */
using System;
using System.Reflection;

namespace TORVITRO.Motion
{
    /// <summary>
    /// Classe d'interface pour la gestion des mouvments de la machine
    /// </summary>
    [Obfuscation]
    public interface IMotion
    {
        /// <summary>
        /// Returns the total count of axes
        /// </summary>
        [Obfuscation]
        int AxeCount { get; }

        /// <summary>
        /// Returns the total count read ports
        /// </summary>
        [Obfuscation]
        int ReadPortCount { get; }

        /// <summary>
        /// Returns the total count of write ports
        /// </summary>
        [Obfuscation]
        int WritePortCount { get;}

        /// <summary>
        /// Read-only integer with no documented meaning, declared next to AxeCount. The interface
        /// fixes only its type, so what it reports is up to each implementation. Callers should
        /// read it as it stands and not treat it as another axis count or as a valid index for
        /// ReadAxe or WriteAxe.
        /// </summary>
        [Obfuscation]
        int PoolAxes { get; }

        /// <summary>
        /// Read-only integer with no documented meaning, declared next to the read and write port
        /// counts. As with PoolAxes, only its type is fixed here. Callers should not assume it
        /// equals ReadPortCount or WritePortCount, or that it bounds the port_num passed to
        /// ReadPort or WritePort.
        /// </summary>
        [Obfuscation]
        int PoolPorts { get;}

        /// <summary>
        /// Returns the precision of an axe (in millimeters)
        /// </summary>
        [Obfuscation]
        double Precision { get; }

        /// <summary>
        /// Read-only flag set by the implementation and not tied by this interface to any method.
        /// ReadAxe, WriteAxe and MoveAxes all exchange raw integer steps, so code that converts
        /// them with Precision, which is in millimetres, should check this flag for each driver
        /// instead of assuming one convention.
        /// </summary>
        [Obfuscation]
        bool UseAbsolute { get; }

        /// <summary>
        /// Sets the path to the driver
        /// </summary>
        [Obfuscation]
        string DriverPath { set; }

        /// <summary>
        /// Sets true to enable data logging, false to disable data logging.
        /// </summary>
        [Obfuscation]
        bool Log { set;}

        /// <summary>
        /// Returns true if a motion is in progress
        /// </summary>
        [Obfuscation]
        bool IsRunning { get; }

        /// <summary>
        /// Retourne true if the machine is able to set the PWM port
        /// if the port is supported
        /// </summary>
        [Obfuscation]
        bool CanSetPWMPort { get; }

        /// <summary>
        /// Error event
        /// </summary>
        [Obfuscation]
        event MotionErrorHandler Error;

        /// <summary>
        /// Switches off the port and log file
        /// </summary>
        [Obfuscation]
        void Dispose();

        /// <summary>
        /// Sends a string to the serial port
        /// The protocole must be given by the machine
        /// </summary>
        [Obfuscation]
        void Send(string s);

        /// <summary>
        /// "Switches on the communication port"
        /// </summary>
        /// <returns>True if the port was correctly opened, else false</returns>
        [Obfuscation]
        bool Open();

        /// <summary>
        /// Switches off the port
        /// </summary>
        /// <returns>True if the port was correctly closed, else false</returns>
        [Obfuscation]
        bool Close();

        /// <summary>
        /// Tests the serial port connection
        /// </summary>
        /// <returns>the result of the connection test</returns>
        [Obfuscation]
        string TestConnection();

        /// <summary>
        /// Gets the general info
        /// </summary>
        [Obfuscation]
        string GetInfo();

        /// <summary>
        /// Gets the manufacturer info
        /// </summary>
        [Obfuscation]
        string GetManufacturer();

        /// <summary>
        /// Retourne la version du driver
        /// </summary>
        [Obfuscation]
        string GetDriverVersion();

        /// <summary>
        /// Retourne le fournisseur
        /// </summary>
        [Obfuscation]
        string GetProvider();

        /// <summary>
        /// Retourne le modèle
        /// </summary>
        [Obfuscation]
        string GetModel();
        
        /// <summary>
        /// Retourne la date de création du driver
        /// </summary>
        [Obfuscation]
        DateTime GetDriverDate();
        
        /// <summary>
        /// Lit une entrée analogique
        /// </summary>
        /// <param name="port_num">Le numéro du port</param>
        /// <returns>La valeur</returns>
        [Obfuscation]
        double ReadPort(int port_num);

        /// <summary>
        /// Lits toutes les sortie logiques
        /// </summary>
        [Obfuscation]
        double[] ReadPorts();

        /// <summary>
        /// Ecrit la valeur d'un port
        /// </summary>
        [Obfuscation]
        void WritePort(int port_num, double value);

        /// <summary>
        /// Ecrits les valeurs de toutes les sorties logiques
        /// </summary>
        [Obfuscation]
        void WritePorts(double[] value);

        /// <summary>
        /// Lit la position d'une axe
        /// </summary>
        [Obfuscation]
        int ReadAxe(int axe_num);

        /// <summary>
        /// Lit la position de toutes les axes
        /// </summary>
        [Obfuscation]
        int[] ReadAxes();

        /// <summary>
        /// Ecrit la position d'une axe. A utiliser pour remettre les axes à 0 à l'origine
        /// en aucun cas pour déplacer une des axes.
        /// En mode continuous, il est possible de déplacer une des axes grâce à cette fonction
        /// </summary>
        /// <param name="axe_num">Numéro de l'axe</param>
        [Obfuscation]
        void WriteAxe(int axe_num, int step);

        /// <summary>
        /// Ecrits la position de toutes les axes.
        /// </summary>
        [Obfuscation]
        void WriteAxes(int[] steps);

        /// <summary>
        /// Déplace les axes
        /// </summary>
        /// <param name="major">Axe majeur (utilisée par le firmware pour les interpolations)</param>
        /// <param name="steps">Le vecteur de déplacement des axes</param>
        /// <param name="hz">La vitesse en nombre de pas par seconde
        ///         La vitesse est la vitesse de l'axe majeur. Les autres axes sont déplacés à une vitesse moindre et proportionnelle
        ///         </param>
        [Obfuscation]
        bool MoveAxes(int major, int[] steps, int hz);

        /// <summary>
        /// Attend que le déplacement en cours soit terminé
        /// </summary>
        [Obfuscation]
        void Flush();

        /// <summary>
        /// Probes
        /// </summary>
        [Obfuscation]
        int ProbePositif(int axe_num, int port, int state, int hz, int accel);

        /// <summary>
        /// Probes
        /// </summary>
        [Obfuscation]
        int ProbeNegatif(int axe_num, int port, int state, int hz, int accel);
        
        /// <summary>
        /// Lance un PWM sur un port donné
        /// </summary>
        [Obfuscation]
        void PWM(int port, double min, double max, double speed);

        /// <summary>
        /// Cancel the current movement
        /// </summary>
        [Obfuscation]
        void Cancel();

        /// <summary>
        /// Suspend le programme
        /// </summary>
        /// <param name="milliseconds">Nombre de millisecondes</param>
        [Obfuscation]
        void Pause(int milliseconds);

        /// <summary>
        /// Send a command to set all outputs to OFF mode and to cancel the current movement.
        /// Should be called only if the machine was starting to do something unexpected.
        /// </summary>
        [Obfuscation]
        void EmergencyStop();

        /// <summary>
        /// Reset the emergency stop flag to allow new movements
        /// </summary>
        [Obfuscation]
        void ResetEmergencyStop();

        /// <summary>
        /// Stocke la donnée dans le fichier log
        /// </summary>
        [Obfuscation]
        void LogData(string s);

        /// <summary>
        /// Sets a language to the motion
        /// </summary>
        [Obfuscation]
        void SetCountry(string name);

        /// <summary>
        /// Gets the number of properties stored by the plugin.
        /// Each plugin has different kind of props. The props must be documented into 
        /// the plugin specific documentation
        /// </summary>
        [Obfuscation]
        int GetPropertiesCount();

        /// <summary>
        /// Gets a property stored into the plugin
        /// </summary>
        /// <param name="index">The index of the property (the method GetPropertiesCount returns the max uindex of the property)</param>
        /// <returns>the value of the property at the given index or null by default</returns>
        [Obfuscation]
        object GetProperty(int index);

        /// <summary>
        /// Gets the string value of the property at the given index (or null if nothing found)
        /// </summary>
        [Obfuscation]
        string GetPropertyString(int index);

        /// <summary>
        /// Sets the a property to the plugin
        /// </summary>
        /// <param name="data">the object typed depending on the document doc</param>
        /// <param name="index">The index of the property. If the index value equals a value returned by GetPropertiesCount()
        /// then the method will be equal to an add operation. Otherwise, if the action is supported, the method
        /// will update the existing value.</param>
        [Obfuscation]
        void SetProperty(int index, object data);
    }

    /// <summary>
    /// Signature of the Error event: the raising object and a plain text message. No exception or
    /// error code is passed, so subscribers only get the string to log or display, and any handler
    /// attached to an implementation must accept this exact pair of parameters.
    /// </summary>
    public delegate void MotionErrorHandler(object sender, string message);
}
