/*
 * Holds a flat record of process number, property name and value.
 */
namespace Caracterizacao.Config
{
    class AbstractDataModel
    {
        public int Processo { get; set; }
        public string Propriadade { get; set; }
        public string Valor { get; set; }
    }
}
