using System;

namespace LanreDex.Models
{
    /// <summary>
    /// A failed request to the map place services.
    /// </summary>
    public class PlacesException : Exception
    {
        public PlacesException(string message) : base(message)
        {
        }
    }
}
