#!/usr/bin/env python3
"""Stand-in for the game's servers: the time and daily challenge server, the dungeon server, and the site that the
connectivity check asks. Not the real servers: it answers from stubs/server-data.json. The game names fixed hosts, so
it is reached as an HTTP proxy: start it with --port P and set http_proxy=http://127.0.0.1:P for the game."""
import argparse
import json
import os
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'server-data.json')) as f:
    DATA = json.load(f)
ORDER = {'new': 'made', 'best': 'rating', 'popular': 'plays'}
PAGE = 10
now = None


def dungeons(found):
    rows = [{k: str(v) for k, v in d.items() if k != 'made'} for d in found]
    return json.dumps({'dungeons': [{'dungeon': rows}] if rows else []})


def runs_ranked(q):
    day = '%04d-%02d-%02d' % (int(q['year']), int(q['month']), int(q['day']))
    runs = DATA['daily']['runs'] if DATA['daily']['date'] == day else []
    return sorted(runs, key=lambda r: r['score'], reverse=True)


def won(q):
    return 'true' if any(r['ID'] == q['ID'] and r['won'] for r in runs_ranked(q)) else 'false'


def stats(q):
    runs = runs_ranked(q)
    me = next((i + 1 for i, r in enumerate(runs) if r['ID'] == q['ID']), None)

    def top(rank):
        return [{'score': str(runs[rank - 1]['score']), 'name': runs[rank - 1]['name']}] if rank <= len(runs) else []

    def near(step):
        rank = me + step if me else 0
        if 1 <= rank <= len(runs):
            return [{'rank': str(rank), 'score': str(runs[rank - 1]['score']), 'name': runs[rank - 1]['name']}]
        return [{'rank': 'empty', 'score': '', 'name': ''}]

    wins = sum(1 for r in runs if r['won'])
    return json.dumps({'daily': [{
        'players': str(len(runs)), 'won': str(wins), 'lost': str(len(runs) - wins),
        'first': top(1), 'second': top(2), 'third': top(3),
        'abovePlayer': near(-1), 'player': near(0), 'belowPlayer': near(1)}]})


def page(q):
    key, start = ORDER.get(q.get('selection')), q.get('start', '')
    if not key or not start.isdigit():
        return 'error'
    ordered = sorted(DATA['dungeons'], key=lambda d: d[key], reverse=True)
    return dungeons(ordered[int(start):int(start) + PAGE])


ROUTES = {
    'time': lambda q: (now or datetime.now(timezone.utc)).strftime('%d%m%Y%H%M%S'),
    'CheckIfPlayerWonAtDate.php': won,
    'GetStatsForDateAndPlayer.php': stats,
    'getAmountOfDungeons.php': lambda q: str(len(DATA['dungeons'])),
    'getDungeons.php': page,
    'search.php': lambda q: dungeons([d for d in DATA['dungeons'] if str(d['ID']) == q.get('dungeonID')]),
}


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query).items()}
        route = ROUTES.get(url.path.rstrip('/').rsplit('/', 1)[-1], lambda q: 'ok')
        try:
            body = route(q).encode()
        except (KeyError, ValueError):
            body = b'error'
        self.send_response(200)
        self.send_header('Content-Type', 'text/plain; charset=utf-8')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


if __name__ == '__main__':
    parser = argparse.ArgumentParser(description=__doc__)
    parser.add_argument('--port', type=int, required=True)
    parser.add_argument('--now', help='the server clock, ddMMyyyyHHmmss (default: the real UTC time)')
    args = parser.parse_args()
    if args.now:
        now = datetime.strptime(args.now, '%d%m%Y%H%M%S')
    ThreadingHTTPServer(('127.0.0.1', args.port), Handler).serve_forever()
