// Stand-in for the maker's BaseService sequence service, which can't be had:
// counts per application and code in memory, so the numbering starts again with the program.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALREVAN.BaseService.Business.Sequence.Models;

namespace GALREVAN.BaseService.Business.Sequence.Models
{
    public class SequenceModel
    {
        public string Value { get; set; }
    }
}

namespace GALREVAN.BaseService.Business.Sequence
{
    public interface ISequenceService
    {
        Task<SequenceModel> GetNextSequenceByCode(Guid applicationId, string code, bool increase);
    }

    public class SequenceService : ISequenceService
    {
        private readonly ConcurrentDictionary<(Guid, string), int> _taken = new();

        public Task<SequenceModel> GetNextSequenceByCode(Guid applicationId, string code, bool increase)
        {
            if (string.IsNullOrEmpty(code))
                return Task.FromResult<SequenceModel>(null);

            var key = (applicationId, code.ToUpperInvariant());
            var next = increase ? _taken.AddOrUpdate(key, 1, (_, taken) => taken + 1) : _taken.GetValueOrDefault(key) + 1;
            return Task.FromResult(new SequenceModel { Value = $"{key.Item2}/{next:D5}" });
        }
    }
}
