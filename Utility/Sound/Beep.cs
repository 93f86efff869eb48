using System;
using System.Threading.Tasks;

namespace Utility.Sound
{
    public static class Beep
    {
        /// <summary>
        /// Plays the sound's tone on a background task, so that the scan is not held up.
        /// </summary>
        public static void AssincronoBeep(TypeSound som)
        {
            Task.Run(() =>
            {
                switch (som)
                {
                    case TypeSound.PRODUTO: Console.Beep(1000, 100); break;
                    case TypeSound.SUCCESS:
                    case TypeSound.Sucesso: Console.Beep(1500, 200); break;
                    case TypeSound.Erro: Console.Beep(400, 500); break;
                }
            });
        }
    }
}
