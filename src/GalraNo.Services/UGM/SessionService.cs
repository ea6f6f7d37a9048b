/*
 * Groups the small UGM services: sessions by year and company, a session count, the sponsor list,
 * a poll by id and an attendee by email. All of them except the poll service query through
 * IDbContext with named parameters. The poll service reads through IRepository<LivePolling>.
 */
using System.Collections.Generic;
using System.Linq;
using GalraNo.core.Data;
using GalraNo.core.Domain.UGM;

namespace GalraNo.Services.UGM
{
    public interface ISessionService
    {
        IEnumerable<Session> GetSessionListByYear(string year, string company);
        IEnumerable<Session> GetSessionsForUgmSite(string year, string company);
        int SessionCount(string year);
    }

    public class SessionService : ISessionService
    {
        private readonly IDbContext _dbContext;

        public SessionService(IDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public IEnumerable<Session> GetSessionListByYear(string year, string company)
        {
            // Year and company are compared as exact text. Sessions come back ordered by date,
            // then start time, then id.
            return _dbContext.SqlQuery<Session>("select * from Session where Year = @year and Company = @company order by SessionDate, StartTime, SessionID",
                new { year, company });
        }

        /// <summary>
        /// The sessions of the year and company with only the fields the UGM site shows.
        /// </summary>
        public IEnumerable<Session> GetSessionsForUgmSite(string year, string company)
        {
            // Only these six columns are selected, so Year, Company and Description stay null in
            // the returned Session objects.
            return _dbContext.SqlQuery<Session>("select SessionID, Title, Room, SessionDate, StartTime, EndTime from Session where Year = @year and Company = @company order by SessionDate, StartTime, SessionID",
                new { year, company });
        }

        public int SessionCount(string year)
        {
            // count(*) is bigint in PostgreSQL, so ::int makes it fit the int read. Single takes
            // the one row a count always returns, and a year with no sessions gives 0.
            return _dbContext.SqlQuery<int>("select count(*)::int from Session where Year = @year", new { year }).Single();
        }
    }

    public interface ISponsorService
    {
        List<Sponsor> GetSponsorList();
    }

    public class SponsorService : ISponsorService
    {
        private readonly IDbContext _dbContext;

        public SponsorService(IDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public List<Sponsor> GetSponsorList()
        {
            // Returns every sponsor in id order, with no filter on Level.
            return _dbContext.SqlQuery<Sponsor>("select * from Sponsor order by SponsorID").ToList();
        }
    }

    public interface ILivePollingService
    {
        LivePolling GetPollByID(int pollId);
    }

    public class LivePollingService : ILivePollingService
    {
        private readonly IRepository<LivePolling> _pollRepository;

        public LivePollingService(IRepository<LivePolling> pollRepository)
        {
            _pollRepository = pollRepository;
        }

        public LivePolling GetPollByID(int pollId)
        {
            return _pollRepository.GetById(pollId);
        }
    }

    public interface IAttendeeService
    {
        Attendee GetAttendeeByEmail(string email);
    }

    public class AttendeeService : IAttendeeService
    {
        private readonly IDbContext _dbContext;

        public AttendeeService(IDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public Attendee GetAttendeeByEmail(string email)
        {
            // Compares Email with = and no case folding. limit 1 with FirstOrDefault gives null
            // when no attendee matches, and when several match it returns one of them in no set
            // order.
            return _dbContext.SqlQuery<Attendee>("select * from Attendee where Email = @email limit 1", new { email }).FirstOrDefault();
        }
    }
}
