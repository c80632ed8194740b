#!/usr/bin/env bash
# Makes sure a RabbitMQ broker answers on 127.0.0.1:5672 for the CTI link over RabbitMQ (ConnectionType RabbitMQ):
# installs Debian's rabbitmq-server when it is missing, keeps it on loopback only (AMQP, Erlang distribution and
# epmd; the guest user may only connect from this machine anyway), starts it without systemd and waits until it
# has started. Needs root. Used by .ci/run and by start.sh; a broker that already answers is left as it is.
set -euo pipefail

answers() { (exec 3<>/dev/tcp/127.0.0.1/5672) 2>/dev/null; }

if answers; then
    exit 0
fi

# Written before the package is installed too, so that nothing it may start listens beyond loopback
# (dpkg keeps this copy of the conffile: --force-confold).
conf=/etc/rabbitmq/rabbitmq-env.conf
want='# Written by TorneLio'"'"'s broker.sh: the broker for the CTI link, on loopback only.
NODENAME=rabbit@localhost
NODE_IP_ADDRESS=127.0.0.1
NODE_PORT=5672
SERVER_ADDITIONAL_ERL_ARGS="-kernel inet_dist_use_interface {127,0,0,1}"
CTL_ERL_ARGS="-kernel inet_dist_use_interface {127,0,0,1}"
export ERL_EPMD_ADDRESS=127.0.0.1'
if [ "$(cat "$conf" 2>/dev/null)" != "$want" ]; then
    mkdir -p /etc/rabbitmq
    printf '%s\n' "$want" > "$conf"
fi
export ERL_EPMD_ADDRESS=127.0.0.1

if [ ! -x /usr/sbin/rabbitmq-server ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y -o Dpkg::Options::=--force-confdef -o Dpkg::Options::=--force-confold rabbitmq-server
fi

# Starting fails when a node is already booting; the wait below covers both.
/usr/sbin/rabbitmq-server -detached || true
for _ in $(seq 1 180); do
    if answers && timeout 30 /usr/sbin/rabbitmqctl -q await_startup >/dev/null 2>&1; then
        echo "broker.sh: RabbitMQ answers on 127.0.0.1:5672"
        exit 0
    fi
    sleep 0.5
done
echo "broker.sh: RabbitMQ did not start on 127.0.0.1:5672; its logs:" >&2
tail -n 40 /var/log/rabbitmq/*.log >&2 || true
exit 1
