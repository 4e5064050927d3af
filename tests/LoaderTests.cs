/*
 * Drives Loader.GetCaracterizacaoTurma over the School fixture's data for each teaching type. It
 * checks the per-student values computed: age on 15 September, retentions and their school years,
 * previous-year failures, languages and parents' employment. Processes go in as ints and come back
 * as string keys; every value is a string, and list values are JSON arrays.
 */
using System.Collections.Generic;
using System.Linq;
using Caracterizacao.Helpers;
using Caracterizacao.Load;
using Caracterizacao.ViewLogic;
using InovarMais.Core.Shared;
using Xunit;

namespace Caracterizacao.Tests
{
    [Collection("School")]
    public class LoaderTests
    {
        readonly School school;

        public LoaderTests(School school)
        {
            this.school = school;
        }

        /// <summary>
        /// Builds a Loader from the fixture's five connection strings and maps each result's
        /// Processo to its values; ToDictionary throws if two results share a Processo.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> Carrega(TipoDeEnsino tipo, int idTurma, params int[] processos)
        {
            var loader = new Loader(school.Cnn[BdItem.Ident], school.Cnn[BdItem.Misi], school.Cnn[BdItem.Regular],
                school.Cnn[BdItem.Profissional], school.Cnn[BdItem.Recorrente]);
            return loader.GetCaracterizacaoTurma(processos, School.Ano, tipo, "994DE5B7-023B-4505-A3C0-F2693879F9C9", idTurma)
                .ToDictionary(a => a.Processo, a => a.CaratericaoMatricula);
        }

        [Fact]
        public void RegularClassGetsAgesRetentionsLanguagesAndBasicFailures()
        {
            // 1004 is requested but enrolled in the fixture's class 4, not class 1, so only three
            // students come back.
            var turma = Carrega(TipoDeEnsino.Regular, 1, 1001, 1002, 1003, 1004);

            Assert.Equal(new[] { "1001", "1002", "1003" }, turma.Keys.OrderBy(k => k));
            Assert.Equal(new[] { "12", "12", "14" }, turma.Values.Select(a => a["Idade 15 Set"]).OrderBy(v => v));
            Assert.DoesNotContain(turma["1001"].Keys, k => k.StartsWith("LOAD_HELPER_"));
            Assert.Equal("Inglês", turma["1001"]["LE(I)"]);
            Assert.Equal("Não", turma["1001"]["Portugues lingua não materna"]);
            Assert.Equal("Sim", turma["1002"]["Ensino articulado"]);
            Assert.Equal("0", turma["1001"]["Nº de retenções"]);
            // With no retentions the regular loader gives the empty JSON array, while the
            // Recorrente case in the theory below expects an empty string.
            Assert.Equal("[]", turma["1001"]["Ano de escolaridade das retenções"]);
            Assert.Equal("1", turma["1002"]["Retenções no ano de escolaridade atual"]);
            Assert.Equal("1", turma["1003"]["Nº de retenções"]);
            Assert.Equal("[\"7º ano\"]", turma["1003"]["Ano de escolaridade das retenções"]);
            Assert.Equal("1", turma["1003"]["Nº de negativas no ano anterior"]);
            Assert.Equal("[\"Matemática\"]", turma["1003"]["Disciplinas com negativa (no secundário, CIF negativa) no ano anterior"]);
        }

        [Fact]
        public void SecondaryFailuresComeFromTheFinalAssessments()
        {
            // Class id 0 still returns 1004, which is enrolled in class 4. Its failures come from
            // the secondary grade rows that the fixture attaches to its previous-year enrolment.
            var aluno = Carrega(TipoDeEnsino.Regular, 0, 1004)["1004"];

            Assert.Equal("1", aluno["Nº de negativas no ano anterior"]);
            Assert.Equal("[\"Matemática\"]", aluno["Disciplinas com negativa (no secundário, CIF negativa) no ano anterior"]);
            Assert.Equal("0", aluno["Nº de retenções"]);
            Assert.Equal("Sim", aluno["Portugues lingua não materna"]);
        }

        [Fact]
        public void EmptyProcessListLoadsNoStudent()
        {
            Assert.Empty(Carrega(TipoDeEnsino.Regular, 0));
        }

        [Fact]
        public void VocationalStudentsOfDifferentYearsCountTheirOwnYearsRetentions()
        {
            // The fixture gives 2002 a 12º vocational enrolment both this year and last, so its
            // retention is counted in its own year as 12º(Pro).
            var turma = Carrega(TipoDeEnsino.Profissional, 0, 2001, 2002);

            Assert.Equal("1", turma["2001"]["Retenções no ano de escolaridade atual"]);
            Assert.Equal("1", turma["2002"]["Retenções no ano de escolaridade atual"]);
            Assert.Equal("[\"12º(Pro)\"]", turma["2002"]["Ano de escolaridade das retenções"]);
        }

        [Theory]
        [InlineData(TipoDeEnsino.Profissional, 2001, "16", "1", "[\"10º(Pro)\"]", "", "Desempregado")]
        [InlineData(TipoDeEnsino.Recorrente, 3001, "35", "0", "", "", "Desempregado")]
        [InlineData(TipoDeEnsino.Profij, 4001, "16", "1", "[\"PROFIJ N 1\"]", "[\"Matemática\",\"Higiene e segurança\"]", "Empregado")]
        public void OtherTeachingTypesLoadTheirClass(TipoDeEnsino tipo, int processo, string idade, string retencoes, string anosRetencoes,
            string negativas, string empregoEncarregado)
        {
            var turma = Carrega(tipo, 0, processo);

            // Each case requests one process and expects exactly that key back; the mother's
            // employment is Empregado in every case, while the guardian's varies by case.
            Assert.Equal(new[] { processo.ToString() }, turma.Keys);
            var aluno = turma[processo.ToString()];
            Assert.Equal(idade, aluno["Idade 15 Set"]);
            Assert.Equal(retencoes, aluno["Nº de retenções"]);
            Assert.Equal(anosRetencoes, aluno["Ano de escolaridade das retenções"]);
            Assert.Equal(negativas, aluno["Disciplinas com negativa (no secundário, CIF negativa) no ano anterior"]);
            Assert.Equal("Empregado", aluno["Sit. Emprego da Mãe"]);
            Assert.Equal(empregoEncarregado, aluno["Sit. Emprego do Encarregado de Educação"]);
        }

        [Fact]
        public void YearNamesAndStudentNamesAreReadFromTheCentralDatabase()
        {
            // GetAnosString must give exactly this list for ids 11, 999, 11. GetAlunos names a
            // regular and a vocational student and leaves out 5555.
            Assert.Equal(new List<string> { "7º ano", "7º ano", "" }, Utils.GetAnosString(new[] { 11, 999, 11 }));
            Assert.Equal(new Dictionary<int, string> { [1001] = "Ana Sousa", [2001] = "Duarte Neves" }, Utils.GetAlunos(new List<int> { 1001, 2001, 5555 }));
        }
    }
}
