using System.Net.Http;
