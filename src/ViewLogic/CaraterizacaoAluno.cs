/*
 * Holds one student's profile values as two name-to-value maps, enrollment data and extra answers,
 * plus the process number. The property lists come only from the enrollment map, and Valor reads
 * from it first, then from the extra map.
 */
using System.Collections.Generic;
using System.Linq;
using InovarMais.Core.Extensions.Collections;

namespace Caracterizacao.ViewLogic
{
    public class CaraterizacaoAluno
    {
        public Dictionary<string, string> CaratericaoMatricula;
        public Dictionary<string, string> CaratericaoExtra;

        public string Processo;

        public CaraterizacaoAluno(Dictionary<string, string> cm, Dictionary<string, string> ce, string processo)
        {
            Processo = processo;
            CaratericaoMatricula = cm;
            CaratericaoExtra = ce;
        }

        public IEnumerable<string> Propriadades()
        {
            return
                CaratericaoMatricula
                    .Select(x => x.Key);
        }

        public IEnumerable<string> GetPropriadadesVazias()
        {
            return
                CaratericaoMatricula
                    .Where(x => string.IsNullOrEmpty(x.Value))
                    .Select(x => x.Key);
        }

        public string Valor(string nomePropriadade)
        {
            // An empty or missing enrollment value falls through to the extra map, so an empty
            // enrollment entry is replaced by an extra answer of the same name.
            var result = CaratericaoMatricula.Try(nomePropriadade, "");
            if (result == "")
            {
                result = CaratericaoExtra.Try(nomePropriadade, "");
            }

            return result;
        }
    }


}
