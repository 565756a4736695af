using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
namespace Geometry
{
    /// <summary>Administrador de colores.</summary>
    sealed class SeriesStore
    {
        /// <summary>Limpia la colección.</summary>
        public void Clear()
        {
            // All three lists are cleared together so that one index keeps pointing to the same
            // colour, weight and slot.
            colors.Clear();
            slots.Clear();
            weights.Clear();
        }
        /// <summary>Comprueba si existe un color.</summary>
        /// <param name="color">Color a comprobar.</param>
        /// <returns>True -> Existe, False -> No Existe</returns>
        public bool Contains(Color color)
        {
            // Duplicates are not refused by Add, so this only reports that at least one entry has
            // the colour.
            return colors.Contains(color);
        }
        /// <summary>Obtiene una capa en particular.</summary>
        /// <param name="index">Posición de la capa.</param>
        /// <returns>Capa.</returns>
        public BufferSlot GetItem(int index)
        {
            // The index is shared with colors and weights; an index outside the list throws
            // ArgumentOutOfRangeException.
            return this.slots[index];
        }
        /// <summary>Establece el nuevo grosor de una capa.</summary>
        /// <param name="index">Posición de la capa.</param>
        /// <param name="weight">Grosor.</param>
        public void SetWeight(int index,double weight)
        {
            // Only replaces an existing weight; the list never grows here, so the index must come
            // from an earlier Add.
            weights[index]=weight;
        }
        /// <summary>Obtiene el grosor de una capa.</summary>
        /// <param name="index">Posición de la capa.</param>
        /// <returns>Grosor.</returns>
        public double GetWeight(int index)
        {
            return weights[index];
        }
        /// <summary>Agrega una nueva capa.</summary>
        /// <param name="color">Color de la capa.</param>
        /// <param name="weight">Grosor.</param>
        /// <param name="slot">Capa.</param>
        public void Add(Color color,double weight,BufferSlot slot)
        {
            // The three lists are appended in the same call so their counts stay equal; this is
            // the only place entries are added.
            colors.Add(color);
            weights.Add(weight);
            slots.Add(slot);
        }
        /// <summary>Obtiene la posión de una capa en particular.</summary>
        /// <param name="color">Capa a buscar.</param>
        /// <returns>Posción.</returns>
        public int IndexOf(Color color)
        {
            // Returns the first match, or -1 when the colour is absent; passing -1 to GetItem or
            // GetWeight throws.
            return colors.IndexOf(color);
        }
        /// <summary>
        /// Parallel lists: entry i of slots, colors and weights belongs to the same layer.
        /// </summary>
        private List<BufferSlot> slots=new List<BufferSlot>();
        private List<Color> colors=new List<Color>();
        private List<double> weights=new List<double>();
        /// <summary>Suscribe un manejador al evento "LostFocus".</summary>
        /// <param name="control">Control.</param>
        /// <param name="handler">Manejador.</param>
        /// <param name="key1">Clave.</param>
        /// <param name="key2">Clave.</param>
        internal static void SubscribeLostFocus(System.Windows.Forms.Control control,EventHandler handler,int key1,int key2)
        {
            for(;;)
            {
                // Subscribes only when key1 XOR key2 matches; otherwise the loop never ends and
                // nothing is subscribed.
                switch(key2^key1)
                {
                    case 0x0000004E:
                        control.LostFocus+=handler;
                        return;
                }
            }
        }
        /// <summary>Obtiene el cuadrado de la longitud de un vector.</summary>
        /// <param name="vector">Vector.</param>
        /// <param name="key1">Clave.</param>
        /// <param name="key2">Clave.</param>
        /// <returns>Longitud al cuadrado.</returns>
        internal static double SquaredLength(ref Vector3D vector,int key1,int key2)
        {
            for(;;)
            {
                // Returns only for the matching key pair; the vector is passed by reference to
                // avoid copying it, and it is not changed.
                switch(key2^key1)
                {
                    case 0x00000069:
                        return vector.LengthSquared;
                }
            }
        }
        /// <summary>Obtiene el valor de una longitud de rejilla.</summary>
        /// <param name="length">Longitud.</param>
        /// <param name="key1">Clave.</param>
        /// <param name="key2">Clave.</param>
        /// <returns>Valor.</returns>
        internal static double GetLengthValue(ref GridLength length,int key1,int key2)
        {
            for(;;)
            {
                // Any key pair other than the matching one loops forever without returning a
                // value.
                switch(key2^key1)
                {
                    case 0x00000049:
                        return length.Value;
                }
            }
        }
        /// <summary>Mide el tamaño de un texto.</summary>
        /// <param name="font">Objeto Font de Dirext3D</param>
        /// <param name="sprite">Objeto Sprite de Dirext3D</param>
        /// <param name="text">Texto.</param>
        /// <param name="format">Formato.</param>
        /// <param name="key1">Clave.</param>
        /// <param name="key2">Clave.</param>
        /// <returns>Dimención del texto.</returns>
        internal static System.Drawing.Rectangle MeasureTextBounds(SlimDX.Direct3D9.Font font,SlimDX.Direct3D9.Sprite sprite,string text,SlimDX.Direct3D9.DrawTextFormat format,int key1,int key2)
        {
            for(;;)
            {
                // Measures only for the matching key pair; any other pair never returns.
                switch(key2^key1)
                {
                    case 0x00000012:
                        return font.MeasureString(sprite,text,format);
                }
            }
        }
        /// <summary>Restablece el buffer de pantalla.</summary>
        /// <param name="device">Dispositivo de la tarjeta grafica virtual.</param>
        /// <param name="parameters">Parametros.</param>
        /// <param name="key1">Clave.</param>
        /// <param name="key2">Clave.</param>
        /// <returns>Información de inicializacción.</returns>
        internal static SlimDX.Result ResetDevice(SlimDX.Direct3D9.Device device,SlimDX.Direct3D9.PresentParameters parameters,int key1,int key2)
        {
            for(;;)
            {
                // The device is reset only when the keys match; the Result is passed back
                // unchanged to the caller.
                switch(key2^key1)
                {
                    case 0x00000061:
                        return device.Reset(parameters);
                }
            }
        }
        /// <summary>Copia un archivo.</summary>
        /// <param name="source">Archivo a copiar.</param>
        /// <param name="destination">Archivo destino.</param>
        /// <param name="overwrite">True -> Si existe, sobreescribir, False -> deja el original</param>
        /// <param name="key1">Clave.</param>
        /// <param name="key2">Clave.</param>
        internal static void CopyFile(string source,string destination,bool overwrite,int key1,int key2)
        {
            for(;;)
            {
                // Copies only for the matching key pair; exceptions from File.Copy propagate to
                // the caller.
                switch(key2^key1)
                {
                    case 0x00000031:
                        System.IO.File.Copy(source,destination,overwrite);
                        return;
                }
            }
        }
        /// <summary>Establece un nuevo valor de ancho de página.</summary>
        /// <param name="page">Página a modificar.</param>
        /// <param name="width">Valor.</param>
        /// <param name="key1">Clave.</param>
        /// <param name="key2">Clave.</param>
        internal static void SetPageWidth(PdfSharp.Pdf.PdfPage page,PdfSharp.Drawing.XUnit width,int key1,int key2)
        {
            for(;;)
            {
                // The width is set only when key1 XOR key2 matches; with any other pair the call
                // never returns.
                switch(key2^key1)
                {
                    case 0x00000065:
                        page.Width=width;
                        return;
                }
            }
        }
    }
}
