using System;
using NORDARIX.NET;
using Xunit;

namespace NORDARIX.Tests
{
    public class RelogioTests
    {
        [Fact]
        public void ObterDataHoraREP_LeOSerialEAHoraDoRelogio()
        {
            using (var ambiente = new Ambiente())
            {
                Assert.Equal(0, Comunicador.Instance.ObterDataHoraREP());
                Assert.Equal(Ambiente.Serie, InterfaceNT.InfoEquipamento.NumeroSerie);
                Assert.InRange(InterfaceNT.InfoEquipamento.DataHora, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }
    }
}
