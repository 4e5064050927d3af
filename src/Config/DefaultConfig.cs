/*
 * Builds the default template questionnaire entirely as in-memory objects, with no file or
 * database read. GetQuestionariosDefault wraps the question list from DefaultConfigIncial in one
 * Questionario that has a fixed ID and name. DefaultConfigIncial writes nearly every Pergunta
 * inline and takes two of them from the helper methods at the bottom, at the positions where they
 * belong in the sequence. Nothing is cached or shared between calls: each call builds new objects,
 * so the methods can be called in any order and any number of times. OrdemDaCategoria sets the
 * order of the categories, and Ordem sets the position of a question inside its category.
 */
using Caracterizacao.Helpers;
using InovarServices;
using System.Collections.Generic;
using System.Linq;

namespace Caracterizacao.Config
{
    /// <summary>
    /// Holds only static members and constants, so callers use it without creating an instance. The
    /// questionnaire content is defined entirely by the object initializers below. Changing the
    /// template means editing those initializers. When editing, keep Categoria and OrdemDaCategoria
    /// consistent across every question in the same group. Every question in a group repeats the
    /// same pair, so one that disagrees would carry a different OrdemDaCategoria from its
    /// neighbours. Also keep each Propriadade distinct, because it is the only field that tells
    /// apart questions that share a Legenda.
    /// </summary>
    public class DefaultConfig
    {
        /// <summary>
        /// Identifier given to the template questionnaire, and the only ID that
        /// GetQuestionariosDefault ever assigns. It is internal, so code outside this assembly
        /// cannot name it. It is a const, so the C# compiler copies its value into every place in
        /// the assembly that refers to it. It is kept as a string, not a Guid, because
        /// Questionario.ID receives it directly.
        /// </summary>
        internal const string GUIDDEFAULT = "994DE5B7-023B-4505-A3C0-F2693879F9C9";
        /// <summary>
        /// Display name for the template. It is private, so code outside this class only sees it
        /// through the Nome of the questionnaire returned by GetQuestionariosDefault.
        /// </summary>
        private const string NOMEDEFAULT = "Questionário modelo";

        /// <summary>
        /// Returns a list that always holds exactly one questionnaire, the template, even though
        /// the return type could carry several. Callers that look for the template by ID will find
        /// GUIDDEFAULT as the ID of that single element.
        /// </summary>
        public static List<Questionario> GetQuestionariosDefault()
        {
            // Calls DefaultConfigIncial again on every invocation, so each caller receives its own
            // Questionario and its own Pergunta objects. Editing a returned question, for example
            // switching its Ativo flag, therefore never leaks into the result of a later call. Two
            // calls in a row give two lists that are equal in content but distinct in identity.
            return new List<Questionario> { new Questionario { ID = GUIDDEFAULT, Nome = NOMEDEFAULT, Perguntas = DefaultConfigIncial() } };
        }

        /// <summary>
        /// Returns the full question set without the Questionario wrapper, and it is public, so it
        /// can also be used on its own. The list holds the framing-text entry, 39 pupil questions,
        /// 6 father questions, 6 mother questions and 7 guardian questions. Inside the pupil group,
        /// Ordem runs from 1 to 37, with LE(I), LE(II) and LE(III) all sharing Ordem 8 and the
        /// helper question filling slot 13. The father and mother groups run from 1 to 6, and the
        /// guardian group runs from 1 to 7. Any new question needs an Ordem that fits this
        /// sequence.
        /// </summary>
        public static List<Pergunta> DefaultConfigIncial()
        {
          
            // The twelve qualification labels, in the order they should be listed. The list starts
            // with no qualification and unknown, runs through the school cycles up to doctorate,
            // and ends with Outra. The father, mother and guardian academic-background questions
            // each call ToList on this array. ToList gives each of them its own List copy, so
            // changing one question's OrdemEmLista leaves the other two unchanged. A label missing
            // here keeps its question's answers out of this explicit sequence.
            var _habilitacoes = new string[] { "Sem Habilitações", "Formação Desconhecida", "Básico (1º ciclo)", "Básico (2º ciclo)", "Básico (3º ciclo)", "Secundário", "Pós-graduação", "Bacharelato", "Licenciatura", "Mestrado", "Doutoramento", "Outra" };
            // School years "1" to "12" as strings, used as the explicit display order for the
            // years in which a pupil was retained. Under plain ordinal string comparison, "10"
            // would come before "2", and this sequence keeps numeric order. Inside the object
            // initializers, an identifier on the left of an assignment binds to a member of the
            // new object, while one on the right binds to a local. So in "Ordem = 4" the name
            // means the Pergunta property, and in "Ordem.ToList()" it means this array.
            var Ordem = new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12" };

            // The order of entries in the collection initializer is the order of the returned
            // list. The framing-text entry comes first, followed by the four groups in category
            // order. Only the early pupil questions up to LE(III), and the retention-year
            // question, set ComTotais. Only "Idade 15 Set" sets ComMedia, and it is shown with the
            // Legenda "Idade". Ensino articulado, NEE and the non-native Portuguese entry all
            // share the Legenda "Outros". The trailing ToList copies the list that was just built,
            // so the caller receives a new List instance.
            return new List<Pergunta>
            {

                GetPerguntaEnquadramento(),
                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    Propriadade = "Sexo",
                    ParaAgregacao = true,
                    Ativo = true,
                    Legenda = "Género",
                    Ordem = 1,
                    OrdemDaCategoria = 1,
                    TipoResposta = TiposResposta.Valor,
                    ComTotais = true,
                    OrdemByValue = true
                                   
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    Ativo = true,
                    ParaAgregacao = true,
                    Propriadade = "Retenções no ano de escolaridade atual",
                    Legenda = "Retenções no ano de escolaridade atual",
                    Ordem = 2,
                    OrdemDaCategoria = 1,
                    TipoResposta = TiposResposta.Valor,
                    ComTotais = true,
                    OrdemByValue = true
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Nº de retenções",
                    Legenda = "Nº de retenções",
                    Ordem = 3,
                    OrdemDaCategoria = 1,
                    TipoResposta = TiposResposta.Valor,                    
                    OrdemByValue = true,
                    ComTotais = true
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Opcoes = new List<string>(),
                    Propriadade = "Ano de escolaridade das retenções",
                    Legenda = "Ano de escolaridade das retenções",
                    Ordem = 4,
                    OrdemDaCategoria = 1,
                    TipoResposta = TiposResposta.OpcoesMultiplas,
                    ComTotais = true,
                    OrdemEmLista = Ordem.ToList()
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Nacionalidade",
                    Legenda = "Nacionalidade",
                    Ordem = 5,
                    OrdemDaCategoria = 1,
                    TipoResposta = TiposResposta.Valor,
                    ComTotais = true,
                    OrdemByValue = true
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Idade 15 Set",
                    Legenda = "Idade",
                    Ordem = 6,
                    OrdemDaCategoria = 1,
                    TipoResposta = TiposResposta.Valor,
                    ComMedia= true,
                    ComTotais = true                    
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Escalão ASE",
                    Legenda = "ASE",
                    OrdemDaCategoria = 1,
                    Ordem = 7,
                    TipoResposta = TiposResposta.Valor,
                    ComTotais = true
                },
                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "LE(I)",
                    Legenda = "LE(I)",
                    OrdemDaCategoria = 1,
                    Ordem = 8,
                    TipoResposta = TiposResposta.Valor,
                    ComTotais = true,
                    OrdemByValue = true
                },
                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "LE(II)",
                    Legenda = "LE(II)",
                    OrdemDaCategoria = 1,
                    Ordem = 8,
                    TipoResposta = TiposResposta.Valor,
                    ComTotais = true,
                    OrdemByValue = true
                },
                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "LE(III)",
                    Legenda = "LE(III)",
                    OrdemDaCategoria = 1,
                    Ordem = 8,
                    TipoResposta = TiposResposta.Valor,
                    ComTotais = true,
                    OrdemByValue = true
                },
                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Ensino articulado",
                    Legenda = "Outros",
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 1,
                    Ordem = 9
                },
                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "NEE",
                    Legenda = "Outros",
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 1,
                    Ordem = 10
                },
                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Portugues lingua não materna",
                    Legenda = "Outros",
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 1,
                    Ordem = 11
                },
                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Nº de negativas no ano anterior",
                    Legenda = "Nº de negativas no ano anterior",                   
                    TipoResposta = TiposResposta.Valor,
                    OrdemByValue = true,
                    OrdemDaCategoria = 1,
                    Ordem = 12
                },

                GetPerguntaDisciplinasComNegativaAnoAnterior(),

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Opcoes = new List<string> {"Sim", "Não" },
                    Propriadade = "PLNM",
                    Legenda = "O português é a tua língua materna?",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Opcoes,
                    OrdemDaCategoria = 1,
                    Ordem = 14
                },


                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Agregado",
                    Legenda = "Com quem vives habitualmente?",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Valor,                    
                    OrdemDaCategoria = 1,
                    Ordem = 15
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Opcoes = new List<string> {"Menos do que 7 horas", "Entre 7 e 8 horas", "Entre 8 e 9 horas", "Entre 9 e 10 horas", "Mais do que 10 horas" },
                    Propriadade = "Horas de descanso",
                    Legenda = "Quantas horas costumas dormir por dia?",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Opcoes,
                    OrdemDaCategoria = 1,
                    Ordem = 16
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Opcoes = new List<string> {"Em casa", "No café", "Na escola", "Não tomo" },
                    Propriadade = "Pequeno-almoço",
                    Legenda = "Onde costumas tomar o pequeno-almoço?",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Opcoes,
                    OrdemDaCategoria = 1,
                    Ordem = 17
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Opcoes = new List<string> {"Sim", "Não" },
                    Propriadade = "Saúde",
                    Legenda = "Tens problemas de saúde?",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Opcoes,
                    OrdemDaCategoria = 1,
                    Ordem = 18
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Opcoes = new List<string> { "Dificuldades visuais", "Dificuldades auditivas", "Dificuldades motoras", "Dificuldades de linguagem", "Alergia(s)",
                    "Asma", "Diabetes", "Epilepsia", "Outra" },
                    Propriadade = "Problemas de saúde",
                    Legenda = "Se sim, quais?",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.OpcoesMultiplas,
                    OrdemDaCategoria = 1,
                    Ordem = 19
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Opcoes = new List<string> {"Sim", "Não" },
                    Propriadade = "Medicação",
                    Legenda = "Tomas alguma medicação habitualmente?",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Opcoes,
                    OrdemDaCategoria = 1,
                    Ordem = 20
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Medicação feita",
                    Legenda = "Se sim, que medicação fazes?",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 1,
                    Ordem = 21
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Opcoes = new List<string> {"Sozinho", "Em grupo", "Com um explicador", "Nas aulas" },
                    Propriadade = "Aprendizagem",
                    Legenda = "Em que situação aprendes melhor?",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Opcoes,
                    OrdemDaCategoria = 1,
                    Ordem = 22
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Opcoes = new List<string> {"Frequentemente", "Raramente", "Nunca" },
                    Propriadade = "Diálogo sobre escola",
                    Legenda = "Em casa, falas sobre escola/estudo?",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Opcoes,
                    OrdemDaCategoria = 1,
                    Ordem = 23
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Opcoes = new List<string> {"Sim", "Não" },
                    Propriadade = "PC",
                    Legenda = "Tens computador em casa?",                    
                    TipoResposta = TiposResposta.Opcoes,
                    OrdemDaCategoria = 1,
                    Ordem = 24
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Opcoes = new List<string> {"Sim", "Não" },
                    Propriadade = "Internet",
                    Legenda = "Em casa, tens ligação à internet?",                    
                    TipoResposta = TiposResposta.Opcoes,
                    OrdemDaCategoria = 1,
                    Ordem = 25
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Disciplina favorita",
                    Legenda = "Qual a tua disciplina favorita?",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 1,
                    Ordem = 26
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Disciplina difícil",
                    Legenda = "Qual a disciplina de que menos gostas?",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 1,
                    Ordem = 27
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Opcoes = new List<string> {"Conteúdos difíceis", "Desinteresse pela disciplina", "Falta de estudo", "Dificuldades em compreender o professor",
                    "Indisciplina na sala de aula", "Falta de atenção/concentração" },
                    Propriadade = "Insucesso",
                    Legenda = "O que contribui mais para o insucesso escolar dos alunos?",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Opcoes,
                    OrdemDaCategoria = 1,
                    Ordem = 28
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Opcoes = new List<string> {"Bom", "Médio", "Fraco" },
                    Propriadade = "Autoavaliação",
                    Legenda = "Consideras-te um aluno...",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Opcoes,
                    OrdemDaCategoria = 1,
                    Ordem = 29
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Opcoes = new List<string> {"12º ano", "Ensino superior" },
                    Propriadade = "Expetativa",
                    Legenda = "Até quando pensas estudar?",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Opcoes,
                    OrdemDaCategoria = 1,
                    Ordem = 30
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Opcoes = new List<string> {"Sim", "Não" },
                    Propriadade = "Gosto pelo estudo",
                    Legenda = "Gostas de estudar?",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Opcoes,
                    OrdemDaCategoria = 1,
                    Ordem = 31
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Opcoes = new List<string> {"Oiço música", "Leio", "Passeio", "Vejo televisão", "Pratico desporto", "Vou ao cinema", "Encontro-me com amigos",
                    "Vou à internet", "Jogo no computador" },
                    Propriadade = "Tempos livres",
                    Legenda = "O que costumas fazer nos tempos livres?",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.OpcoesMultiplas,
                    OrdemDaCategoria = 1,
                    Ordem = 32
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Opcoes = new List<string> {"Diariamente", "Em véspera de teste", "Raramente", "Nunca" },
                    Propriadade = "Hábitos de estudo",
                    Legenda = "Quando estudas?",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Opcoes,
                    OrdemDaCategoria = 1,
                    Ordem = 33
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Opcoes = new List<string> {"Em casa", "Na escola", "Em casa de amigos", "Na explicação", "Em casa de familiares", "Noutro local", "Não estudo" },
                    Propriadade = "Local de estudo",
                    Legenda = "Onde costumas estudar?",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Opcoes,
                    OrdemDaCategoria = 1,
                    Ordem = 34
                },

                new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Opcoes = new List<string> {"Sim", "Não" },
                    Propriadade = "Apoio no estudo",
                    Legenda = "Tens ajuda no estudo?",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Opcoes,
                    OrdemDaCategoria = 1,
                    Ordem = 35
                }

                , new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Profissão",
                    Legenda = "Que profissão gostarias de ter?",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 1,
                    Ordem = 36
                }
                , new Pergunta
                {
                    Categoria = "Dados dos Alunos",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Info adicional",
                    Legenda = "Escreve aqui o que considerares importante o teu DT saber",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 1,
                    Ordem = 37
                }

                , new Pergunta
                {
                    Categoria = "Dados do Pai",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Nacionalidade Pai",
                    Legenda = "Nacionalidade",
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 2,
                    Ordem = 1
                }

                , new Pergunta
                {
                    Categoria = "Dados do Pai",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Form. Académica do Pai",
                    Legenda = "Form. Académica",
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 2,
                    Ordem = 2,
                    OrdemEmLista = _habilitacoes.ToList()
                }

                , new Pergunta
                {
                    Categoria = "Dados do Pai",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Sit. Emprego do Pai",
                    Legenda = "Sit. Emprego",
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 2,
                    Ordem = 3,
                    OrdemByValue = true
                }

                , new Pergunta
                {
                    Categoria = "Dados do Pai",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Idade Pai",
                    Legenda = "Idade",
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 2,
                    Ordem = 4,
                    OrdemByValue = true
                }

                , new Pergunta
                {
                    Categoria = "Dados do Pai",
                    ParaAgregacao = false,
                    Ativo = true,
                    Propriadade = "Contacto telefónico Pai",
                    Legenda = "Nº telefone",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 2,
                    Ordem = 5,
                    OrdemByValue = true
                }

                , new Pergunta
                {
                    Categoria = "Dados do Pai",
                    ParaAgregacao = false,
                    Ativo = true,
                    Propriadade = "Email Pai",
                    Legenda = "Email",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 2,
                    Ordem = 6,
                    OrdemByValue = true
                }


                , new Pergunta
                {
                    Categoria = "Dados da Mãe",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Nacionalidade Mãe",
                    Legenda = "Nacionalidade",
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 3,
                    Ordem = 1,
                    OrdemByValue = true
                }

                , new Pergunta
                {
                    Categoria = "Dados da Mãe",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Form. Académica da Mãe",
                    Legenda = "Form. Académica",
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 3,
                    Ordem = 2,
                    OrdemEmLista = _habilitacoes.ToList()
                }

                , new Pergunta
                {
                    Categoria = "Dados da Mãe",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Sit. Emprego da Mãe",
                    Legenda = "Sit. Emprego",
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 3,
                    Ordem = 3,
                    OrdemByValue = true
                }

                , new Pergunta
                {
                    Categoria = "Dados da Mãe",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Idade Mãe",
                    Legenda = "Idade",
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 3,
                    Ordem = 4,
                    OrdemByValue = true
                }

                , new Pergunta
                {
                    Categoria = "Dados da Mãe",
                    ParaAgregacao = false,
                    Ativo = true,
                    Propriadade = "Contacto telefónico Mãe",
                    Legenda = "Nº telefone",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 3,
                    Ordem = 5,
                    OrdemByValue = true
                }

                , new Pergunta
                {
                    Categoria = "Dados da Mãe",
                    ParaAgregacao = false,
                    Ativo = true,
                    Propriadade = "Email Mãe",
                    Legenda = "Email",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 3,
                    Ordem = 6,
                    OrdemByValue = true
                }

              , new Pergunta
              {
                  Categoria = "Dados do Encarregado de Educação",
                  ParaAgregacao = true,
                  Ativo = true,
                  Propriadade = "Parentesco do Encarregado de Educação",
                  Legenda = "Parentesco",
                  TipoResposta = TiposResposta.Valor,
                  OrdemDaCategoria = 4,
                  Ordem = 1,
                  OrdemByValue = true
              }

                , new Pergunta
                {
                    Categoria = "Dados do Encarregado de Educação",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Nacionalidade Encarregado de Educação",
                    Legenda = "Nacionalidade",
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 4,
                    Ordem = 2,
                    OrdemByValue = true
                }

                , new Pergunta
                {
                    Categoria = "Dados do Encarregado de Educação",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Form. Académica do Encarregado de Educação",
                    Legenda = "Form. Académica",
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 4,
                    Ordem = 3,
                    OrdemEmLista = _habilitacoes.ToList()
                }

                , new Pergunta
                {
                    Categoria = "Dados do Encarregado de Educação",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Sit. Emprego do Encarregado de Educação",
                    Legenda = "Sit. Emprego",
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 4,
                    Ordem = 4,
                    OrdemByValue = true
                }

                , new Pergunta
                {
                    Categoria = "Dados do Encarregado de Educação",
                    ParaAgregacao = false,
                    Ativo = true,
                    Propriadade = "Contacto telefónico Encarregado de Educação",
                    Legenda = "Nº telefone",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 4,
                    Ordem = 5,
                    OrdemByValue = true
                }

                , new Pergunta
                {
                    Categoria = "Dados do Encarregado de Educação",
                    ParaAgregacao = false,
                    Ativo = true,
                    Propriadade = "Email Encarregado de Educação",
                    Legenda = "Email",
                    PodeSerPreenchidoPeloUtilizador = true,
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 4,
                    Ordem = 6,
                    OrdemByValue = true
                }

                , new Pergunta
                {
                    Categoria = "Dados do Encarregado de Educação",
                    ParaAgregacao = true,
                    Ativo = true,
                    Propriadade = "Idade Encarregado de Educação",
                    Legenda = "Idade",
                    TipoResposta = TiposResposta.Valor,
                    OrdemDaCategoria = 4,
                    Ordem = 7,
                    OrdemByValue = true
                }
            }.ToList();
        }

        /// <summary>
        /// Builds the introductory-text entry that opens the template. DefaultConfigIncial places
        /// it first, with OrdemDaCategoria 0 and Ordem 0, which puts it ahead of every real
        /// question under both ordering fields. The method is public, so callers can obtain this
        /// entry alone without building the whole question list. Each call returns a new Pergunta.
        /// </summary>
        public static Pergunta GetPerguntaEnquadramento()
        {
            // This is the only entry in the template with Ativo set to false and the only one with
            // IsEnquadramento set to true. ParaAgregacao, Opcoes and the totals flags are left
            // unset here, so they keep whatever defaults Pergunta gives them. In contrast, every
            // question in the pupil and parent groups sets Ativo and ParaAgregacao explicitly. The
            // Valor response type matches the other free-value entries, and Propriadade and
            // Legenda both carry the same label.
            return new Pergunta
            {
                Categoria = "Enquadramento",
                Propriadade = "Texto introdutório",
                Ativo = false,
                Legenda = "Texto introdutório",
                Ordem = 0,
                OrdemDaCategoria = 0,
                TipoResposta = TiposResposta.Valor,
                IsEnquadramento = true
            };
        }
      
        /// <summary>
        /// Builds the pupil question about subjects failed in the previous year, which
        /// DefaultConfigIncial inserts at Ordem 13. That slot sits between "Nº de negativas no ano
        /// anterior" at 12 and the language question at 14. The method is public, so this question
        /// can be obtained on its own. Each call returns a new instance.
        /// </summary>
        public static Pergunta GetPerguntaDisciplinasComNegativaAnoAnterior()
        {
            // This is a multiple-choice question whose Opcoes list starts empty, like the
            // retention-year question, and it sets OrdemByValue rather than an explicit
            // OrdemEmLista. Unlike most questions from Ordem 14 onward, it does not set
            // PodeSerPreenchidoPeloUtilizador. Its Propriadade and Legenda are the same long text,
            // so any code that matches on Propriadade must use the exact string.
            return new Pergunta
            {
                Categoria = "Dados dos Alunos",
                ParaAgregacao = true,
                Ativo = true,
                Opcoes = new List<string> { },
                Propriadade = "Disciplinas com negativa (no secundário, CIF negativa) no ano anterior",
                Legenda = "Disciplinas com negativa (no secundário, CIF negativa) no ano anterior",
                TipoResposta = TiposResposta.OpcoesMultiplas,
                OrdemByValue = true,                   
                OrdemDaCategoria = 1,
                Ordem = 13
            };
        }

    }
}
