/*
 * Checks ConfigService's per-year questionnaire configuration. It covers the template a year gets
 * when asked with id "0", the migration of the flat question lists that the School fixture stores
 * for School.AnoMigrado and the year after, and saving and reading back. It also covers the static
 * preparation step, the choice of questionnaire and the default property list. Years 2031 and 2032
 * are each used by one test only, so their saved configurations cannot interfere.
 */
using System.Collections.Generic;
using System.Linq;
using Caracterizacao.Config;
using Xunit;

namespace Caracterizacao.Tests
{
    [Collection("School")]
    public class ConfigTests
    {
        const string Modelo = "994DE5B7-023B-4505-A3C0-F2693879F9C9";

        [Fact]
        public void NewYearGetsTheSavedTemplateQuestionnaire()
        {
            // For 2031 the template questionnaire is expected, with exactly one framing question,
            // every question user-fillable and no user-created properties.
            var config = new ConfigService(2031);
            var questionario = config.GetQuestionarioOuModelo("0");

            Assert.Equal(Modelo, questionario.ID);
            Assert.Contains(2031, ConfigService.GetAvailableYears());
            Assert.Single(questionario.Perguntas, p => p.IsEnquadramento);
            Assert.NotEmpty(config.GetQuestions(Modelo));
            Assert.All(config.GetQuestions(Modelo), p => Assert.True(p.PodeSerPreenchidoPeloUtilizador));
            Assert.Empty(config.GetUserProperties(Modelo));
        }

        [Fact]
        public void MigrationsOrderAndWrapAnOldFlatQuestionList()
        {
            // School stored three flat questions for this year: Medicação and Alergias under
            // Saúde, Irmãos under Família, with only Alergias given an Ordem. The result keeps
            // that order behind a new framing question, and its category orders 0, 1, 2, 1 put
            // both Saúde questions under 1.
            var questionario = new ConfigService(School.AnoMigrado).GetQuestionarioOuModelo("outro");
            var perguntas = questionario.Perguntas;

            Assert.Equal("Questionário modelo", questionario.Nome);

            Assert.Equal(new[] { "Texto introdutório", "Medicação", "Irmãos", "Alergias" }, perguntas.Select(p => p.Propriadade));
            Assert.Equal(new[] { 0, 1, 2, 1 }, perguntas.Select(p => p.OrdemDaCategoria));
            Assert.Equal(new[] { 0, 3, 1, 2 }, perguntas.Select(p => p.Ordem));
            Assert.True(perguntas[1].PodeSerPreenchidoPeloUtilizador);

            // The next year's stored list already carries category and question orders; Medicação
            // must still come out user-fillable.
            var ordenada = new ConfigService(School.AnoMigrado + 1).GetQuestionarioOuModelo("outro").Perguntas;
            Assert.True(ordenada.Single(p => p.Propriadade == "Medicação").PodeSerPreenchidoPeloUtilizador);
        }

        [Fact]
        public void SavedChangesAreReadBackAndFramingTextNeedsAnActiveQuestion()
        {
            var config = new ConfigService(2032);
            Assert.Equal("", config.GetTextoEnquadramento(Modelo));
            // The new question and the framing edits are made on objects returned by GetConfig and
            // then passed to Save; a fresh ConfigService for the same year must read them back.
            config.GetConfig()[0].Perguntas.Add(new Pergunta { Propriadade = "Transporte", CreatedByUser = true });

            var enquadramento = config.GetConfig()[0].Perguntas.First(p => p.IsEnquadramento);
            enquadramento.Ativo = true;
            enquadramento.TextoEnquadramento = "Bem-vindos";
            config.Save(config.GetConfig());

            var lido = new ConfigService(2032);
            Assert.Equal("Bem-vindos", lido.GetTextoEnquadramento(Modelo));
            Assert.Equal("Transporte", Assert.Single(lido.GetUserProperties(Modelo)).Propriadade);
        }

        [Fact]
        public void PreparingAddsTheFramingQuestionOnceAndRenamesTheOldProperty()
        {
            var lista = new List<Questionario>
            {
                new Questionario { ID = "a", Perguntas = new List<Pergunta> { new Pergunta { Propriadade = "Disciplinas com negativa no ano anterior" } } },
                new Questionario { ID = "b" },
            };

            // The first pass puts a framing question in front and renames the old property to the
            // DefaultConfig name, so gravar is true; a questionnaire with null Perguntas stays
            // null. The second pass finds nothing to change, so gravar is false and no second
            // framing question appears.
            ConfigService.PreparaQuestionarios(lista, out var gravar);
            Assert.True(gravar);
            Assert.Equal(2, lista[0].Perguntas.Count);
            Assert.True(lista[0].Perguntas[0].IsEnquadramento);
            Assert.Equal(DefaultConfig.GetPerguntaDisciplinasComNegativaAnoAnterior().Propriadade, lista[0].Perguntas[1].Propriadade);
            Assert.Null(lista[1].Perguntas);

            ConfigService.PreparaQuestionarios(lista, out gravar);
            Assert.False(gravar);
            Assert.Equal(2, lista[0].Perguntas.Count);

            // A null list gives back exactly one questionnaire and asks for it to be saved.
            Assert.Single(ConfigService.PreparaQuestionarios(null, out gravar));
            Assert.True(gravar);
        }

        [Fact]
        public void QuestionnaireIsPickedByIdThenTemplateThenFirst()
        {
            var a = new Questionario { ID = "a" };
            var modelo = new Questionario { ID = Modelo };
            // An exact id wins regardless of position, and " 0 " with spaces picks the template
            // even when it comes second. An unknown id falls back to a, past the null entry, and
            // an empty list gives null.
            Assert.Same(a, ConfigService.EscolheQuestionario(new List<Questionario> { modelo, a }, "a"));
            Assert.Same(modelo, ConfigService.EscolheQuestionario(new List<Questionario> { a, modelo }, " 0 "));
            Assert.Same(a, ConfigService.EscolheQuestionario(new List<Questionario> { null, a }, "x"));
            Assert.Null(ConfigService.EscolheQuestionario(new List<Questionario>(), "a"));
        }

        [Fact]
        public void DefaultPropertiesAreTheEnrolmentColumnsWithoutHelpers()
        {
            var propriadades = ConfigService.DaPropriadadesDefault();

            Assert.Contains("Sexo", propriadades);
            Assert.Contains("Idade 15 Set", propriadades);
            Assert.DoesNotContain(propriadades, p => p.StartsWith("LOAD_HELPER_"));
        }
    }
}
