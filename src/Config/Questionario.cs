/*
 * Stored questionnaire shapes: a Questionario groups an ID, a name and its questions.
 */
using System.Collections.Generic;

namespace Caracterizacao.Config
{
    public class LinhaDadosExtraConfigAluno
    {
        public bool PodeSubmeterNovamente { get; set; }
    }
    public class Questionario
    {
        public string ID { get; set; }
        public string Nome { get; set; }
        public List<Pergunta> Perguntas { get; set; }
    }
}
